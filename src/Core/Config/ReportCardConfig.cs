/*
 * Wraps one card row of the LIVE_AnalysisCard form. The constructor loads the card by Id through
 * the business data service and throws if no row matches. The properties then read the Id, name,
 * comma-separated field list and saved static JSON from that same object. LoadSourceData reads the
 * rows of the form named in the card's SourceFormId, with no filter. Card is the held object
 * itself, so a caller that changes and saves it, as the report card service does with StaticData,
 * changes the instance kept here.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.K3.Mobile.Live.Core.Config
{
    /// <summary>
    /// 卡片配置：卡片表单（LIVE_AnalysisCard）中的一张卡片
    /// </summary>
    public class ReportCardConfig
    {
        private readonly Context ctx;

        /// <summary>
        /// 构造函数：读取卡片，卡片不存在时抛出异常
        /// </summary>
        /// <param name="cardId">卡片Id</param>
        /// <param name="ctx">上下文</param>
        /// <param name="reserved">调用方均传false，未使用</param>
        public ReportCardConfig(string cardId, Context ctx, bool reserved)
        {
            this.ctx = ctx;
            long cardIdValue;
            // A card Id that is not a number is looked up as 0 instead of failing here. The
            // missing-card exception below then reports the original text.
            long.TryParse(cardId, out cardIdValue);
            QueryBuilderParemeter para = new QueryBuilderParemeter()
            {
                FormId = "LIVE_AnalysisCard",
                FilterClauseWihtKey = "FID = @FID"
            };
            para.SqlParams.Add(new SqlParam("@FID", KDDbType.Int64, cardIdValue));
            this.Card = Load(para).FirstOrDefault();
            if (this.Card == null)
            {
                throw new Exception(string.Format("卡片不存在，卡片Id：{0}", cardId));
            }
        }

        /// <summary>
        /// 卡片数据对象
        /// </summary>
        public DynamicObject Card { get; private set; }

        /// <summary>
        /// 卡片Id
        /// </summary>
        public string CardId
        {
            get { return Card.GetPropertyValue<long>("Id", 0).ToString(); }
        }

        /// <summary>
        /// 卡片标题
        /// </summary>
        public string CartTitle
        {
            get { return Card.GetPropertyValue<string>("Name", null); }
        }

        /// <summary>
        /// 字段（逗号分隔保存）
        /// </summary>
        public List<string> Fields
        {
            // The list is split again on every read. Stored "Org,Amount" gives ["Org", "Amount"].
            // Spaces are not trimmed, so "Org, Amount" yields " Amount" as the second name.
            get { return Card.GetPropertyValue<string>("Fields", "").Split(',').ToList(); }
        }

        /// <summary>
        /// 卡片静态表保存的数据（JSON），未保存时为空
        /// </summary>
        public string StaticData
        {
            get { return Card.GetPropertyValue<string>("StaticData", null); }
        }

        /// <summary>
        /// 读取卡片数据源表单（SourceFormId）的行
        /// </summary>
        public DynamicObject[] LoadSourceData()
        {
            return Load(new QueryBuilderParemeter() { FormId = Card.GetPropertyValue<string>("SourceFormId", null) });
        }

        private DynamicObject[] Load(QueryBuilderParemeter para)
        {
            // Each load fetches the form's metadata by Id first, because the loader needs the
            // form's object type to build rows.
            var metaData = FormMetaDataCache.GetCachedFormMetaData(ctx, para.FormId);
            return BusinessDataServiceHelper.Load(ctx, metaData.BusinessInfo.GetDynamicObjectType(), para);
        }
    }
}
