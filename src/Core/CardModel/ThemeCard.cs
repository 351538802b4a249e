using Kingdee.K3.Mobile.Live.Core.CardModel.ReportCard;
using System.Collections.Generic;

namespace Kingdee.K3.Mobile.Live.Core.CardModel.ThemeCard
{
    /// <summary>
    /// 主题卡片：主题下的卡片列表
    /// </summary>
    public class LiveThemeCard
    {
        /// <summary>
        /// 主题Id
        /// </summary>
        public string ThemeId { get; set; }

        /// <summary>
        /// 卡片
        /// </summary>
        public List<LiveThemeData> Cards { get; set; }
    }

    /// <summary>
    /// 主题下的一张卡片
    /// </summary>
    public class LiveThemeData
    {
        /// <summary>
        /// 卡片Id
        /// </summary>
        public string CardId { get; set; }

        /// <summary>
        /// 卡片标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 卡片静态表保存的数据，框子中及未保存时为空
        /// </summary>
        public List<LiveReportData> Data { get; set; }
    }
}
