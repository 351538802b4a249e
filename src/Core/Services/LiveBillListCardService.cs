/*
 * Builds a data-list card by copying, for each source row of the card's form, every configured
 * field's value into a new dictionary row. Rows keep the order in which they were loaded, and a
 * field a row lacks is stored as null.
 */
using Kingdee.BOS;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.K3.Mobile.Live.Core.CardModel.BillListCard;
using Kingdee.K3.Mobile.Live.Core.Config;
using Kingdee.K3.Mobile.Live.Core.Params;
using System.Collections.Generic;

namespace Kingdee.K3.Mobile.Live.Core.Services
{
    /// <summary>
    /// 数据列表卡片服务：数据源的行，只含卡片的字段
    /// </summary>
    public class LiveBillListCardService<TCard, TData>
        where TCard : LiveBillListCard, new()
        where TData : LiveBillListData, new()
    {
        private readonly ReportCardConfig cardConfig;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="cardConfig">卡片配置</param>
        /// <param name="requestParams">数据列表卡片查询参数</param>
        public LiveBillListCardService(Context ctx, ReportCardConfig cardConfig, BillListCardQueryParams requestParams)
        {
            this.cardConfig = cardConfig;
        }

        /// <summary>
        /// 卡片数据：按保存顺序的行
        /// </summary>
        public TCard GetCardData()
        {
            // Fields is read once and the same list both goes into the card and drives the copy,
            // since each read of cardConfig.Fields splits the stored text again.
            List<string> fields = cardConfig.Fields;
            TCard card = new TCard() { CardId = cardConfig.CardId, Fields = fields, Data = new List<LiveBillListData>() };
            foreach (DynamicObject row in cardConfig.LoadSourceData())
            {
                TData data = new TData();
                fields.ForEach(x => data[x] = row.GetPropertyValue<object>(x, null));
                card.Data.Add(data);
            }
            return card;
        }
    }
}
