/*
 * Turns a card's source rows into report data: rows are grouped by the value of the first field,
 * and each group gets the sum of every other field. With isSaveStatic, the result is also written
 * as JSON into the card's StaticData and saved back to the card form, which is where the theme
 * card list reads it. The frame service returns only the card Id and field list, without loading
 * source rows.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.K3.Core.Mobile.Utils;
using Kingdee.K3.Mobile.Live.Core.CardModel.ReportCard;
using Kingdee.K3.Mobile.Live.Core.Config;
using Kingdee.K3.Mobile.Live.Core.Params;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.K3.Mobile.Live.Core.Services
{
    /// <summary>
    /// 报表卡片服务：按维度汇总数据源的度量
    /// </summary>
    public class LiveReportCardService<TCard, TData>
        where TCard : LiveReportCard, new()
        where TData : LiveReportData, new()
    {
        private readonly Context ctx;

        private readonly ReportCardConfig cardConfig;

        private readonly bool isSaveStatic;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="cardConfig">卡片配置</param>
        /// <param name="requestParams">报表卡片查询参数</param>
        /// <param name="reserved">调用方均传false，未使用</param>
        /// <param name="isSaveStatic">是否把数据保存到卡片静态表</param>
        public LiveReportCardService(Context ctx, ReportCardConfig cardConfig, ReportCardQueryParams requestParams, bool reserved, bool isSaveStatic)
        {
            this.ctx = ctx;
            this.cardConfig = cardConfig;
            this.isSaveStatic = isSaveStatic;
        }

        /// <summary>
        /// 卡片数据：每个维度值一项（按首次出现的顺序），含各度量的合计
        /// </summary>
        public TCard GetCardData()
        {
            List<string> fields = cardConfig.Fields;
            TCard card = new TCard() { CardId = cardConfig.CardId, Fields = fields, Data = new List<LiveReportData>() };
            // Fields [Region, Amount] with rows (East, 5), (West, 2), (East, 3) give East →
            // {Amount: 8} then West → {Amount: 2}, in first-seen order. Rows lacking the dimension
            // share a null key.
            foreach (var group in cardConfig.LoadSourceData().GroupBy(x => x.GetPropertyValue<object>(fields[0], null)))
            {
                // Measures are read with default 0, so a row without one adds nothing to its sum.
                // A card with a single field gives empty Values dictionaries.
                card.Data.Add(new TData()
                {
                    Name = group.Key,
                    Values = fields.Skip(1).ToDictionary(x => x, x => group.Sum(y => y.GetPropertyValue<decimal>(x, 0)))
                });
            }

            if (isSaveStatic)
            {
                // Only the data list is serialized, which is the shape LiveThemeCardService reads
                // back as List<LiveReportData>.
                cardConfig.Card["StaticData"] = JsonConvert.SerializeObject(card.Data);
                var metaData = FormMetaDataCache.GetCachedFormMetaData(ctx, "LIVE_AnalysisCard");
                var saveResult = BusinessDataServiceHelper.Save(ctx, metaData.BusinessInfo, cardConfig.Card, null, "");
                if (!saveResult.IsSuccess)
                {
                    // On a failed save this throws code 102 with the joined messages and returns
                    // no card. StaticData has already been changed on the held Card object.
                    throw new KDUserFriendlyException(102, MobBusinessUtils.GetErrMsgFromOperationResult("保存失败，失败原因：", saveResult));
                }
            }
            return card;
        }
    }

    /// <summary>
    /// 报表卡片框子服务：卡片Id和字段，不含数据
    /// </summary>
    public class LiveReportCardFrameService<TCard, TData>
        where TCard : LiveReportCard, new()
        where TData : LiveReportData, new()
    {
        private readonly ReportCardConfig cardConfig;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="cardConfig">卡片配置</param>
        public LiveReportCardFrameService(ReportCardConfig cardConfig)
        {
            this.cardConfig = cardConfig;
        }

        /// <summary>
        /// 卡片框子
        /// </summary>
        public TCard GetCardData()
        {
            // Data is left null here, not an empty list.
            return new TCard() { CardId = cardConfig.CardId, Fields = cardConfig.Fields };
        }
    }
}
