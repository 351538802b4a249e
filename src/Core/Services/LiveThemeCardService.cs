/*
 * Lists the cards of a theme. The frame service loads the theme row by Id, walks its
 * AnalysisThemeEntry rows in order and turns each referenced card into an item through the virtual
 * CreateData. The base item carries only card Id and title. The derived service overrides
 * CreateData to add the report data saved earlier in the card's StaticData, so both share the
 * loading and ordering and differ only per card.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.K3.Mobile.Live.Core.CardModel.ReportCard;
using Kingdee.K3.Mobile.Live.Core.CardModel.ThemeCard;
using Kingdee.K3.Mobile.Live.Core.Config;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.K3.Mobile.Live.Core.Services
{
    /// <summary>
    /// 主题卡片列表框子服务：主题下的卡片（Id和标题），不含数据
    /// </summary>
    public class LiveThemeCardFrameService<TCard, TData>
        where TCard : LiveThemeCard, new()
        where TData : LiveThemeData, new()
    {
        private readonly Context ctx;

        private readonly string themeId;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="themeId">主题Id</param>
        public LiveThemeCardFrameService(Context ctx, string themeId)
        {
            this.ctx = ctx;
            this.themeId = themeId;
        }

        /// <summary>
        /// 主题下的卡片，按分录顺序
        /// </summary>
        public TCard GetCardData()
        {
            QueryBuilderParemeter para = new QueryBuilderParemeter()
            {
                FormId = "LIVE_AnalysisTheme",
                FilterClauseWihtKey = "FID = @FID"
            };
            // long.Parse throws FormatException for a non-numeric theme Id, and First below throws
            // if no theme has that Id, so a missing theme fails before any card is read.
            para.SqlParams.Add(new SqlParam("@FID", KDDbType.Int64, long.Parse(themeId)));
            var metaData = FormMetaDataCache.GetCachedFormMetaData(ctx, "LIVE_AnalysisTheme");
            DynamicObject theme = BusinessDataServiceHelper.Load(ctx, metaData.BusinessInfo.GetDynamicObjectType(), para).First();

            TCard card = new TCard() { ThemeId = themeId, Cards = new List<LiveThemeData>() };
            // Each entry builds a full ReportCardConfig, one card load per entry. An entry
            // referring to a card that no longer exists makes that constructor throw, which ends
            // the whole list.
            foreach (DynamicObject entry in theme.GetPropertyValue<DynamicObjectCollection>("AnalysisThemeEntry", null))
            {
                ReportCardConfig cardConfig = new ReportCardConfig(entry.GetPropertyValue<long>("CardId_Id", 0).ToString(), ctx, false);
                card.Cards.Add(CreateData(cardConfig));
            }
            return card;
        }

        /// <summary>
        /// 一张卡片的列表项
        /// </summary>
        protected virtual TData CreateData(ReportCardConfig cardConfig)
        {
            return new TData() { CardId = cardConfig.CardId, Title = cardConfig.CartTitle };
        }
    }

    /// <summary>
    /// 主题卡片列表服务：框子加上卡片静态表保存的数据
    /// </summary>
    public class LiveThemeCardService<TCard, TData> : LiveThemeCardFrameService<TCard, TData>
        where TCard : LiveThemeCard, new()
        where TData : LiveThemeData, new()
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="themeId">主题Id</param>
        public LiveThemeCardService(Context ctx, string themeId) : base(ctx, themeId)
        {
        }

        /// <summary>
        /// 一张卡片的列表项，含静态数据
        /// </summary>
        protected override TData CreateData(ReportCardConfig cardConfig)
        {
            TData data = base.CreateData(cardConfig);
            // Cards never saved keep Data null. Otherwise Data holds the grouped values as stored
            // the last time the report card was built with isSaveStatic, not the current source
            // rows.
            if (!string.IsNullOrEmpty(cardConfig.StaticData))
            {
                data.Data = JsonConvert.DeserializeObject<List<LiveReportData>>(cardConfig.StaticData);
            }
            return data;
        }
    }
}
