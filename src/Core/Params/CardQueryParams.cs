using System;

namespace Kingdee.K3.Mobile.Live.Core.Params
{
    /// <summary>
    /// 报表卡片查询参数
    /// </summary>
    public class ReportCardQueryParams
    {
        /// <summary>
        /// 卡片Id
        /// </summary>
        public String CardId { get; set; }

        /// <summary>
        /// 主题Id
        /// </summary>
        public String ThemeId { get; set; }
    }

    /// <summary>
    /// 数据列表卡片查询参数
    /// </summary>
    public class BillListCardQueryParams
    {
        /// <summary>
        /// 卡片Id
        /// </summary>
        public String CardId { get; set; }
    }
}
