using System.Collections.Generic;

namespace Kingdee.K3.Mobile.Live.Core.CardModel.ReportCard
{
    /// <summary>
    /// 报表卡片：第一个字段为维度，其余为度量
    /// </summary>
    public class LiveReportCard
    {
        /// <summary>
        /// 卡片Id
        /// </summary>
        public string CardId { get; set; }

        /// <summary>
        /// 字段
        /// </summary>
        public List<string> Fields { get; set; }

        /// <summary>
        /// 数据，框子中为空
        /// </summary>
        public List<LiveReportData> Data { get; set; }
    }

    /// <summary>
    /// 报表卡片数据：一个维度值及各度量的合计
    /// </summary>
    public class LiveReportData
    {
        /// <summary>
        /// 维度值
        /// </summary>
        public object Name { get; set; }

        /// <summary>
        /// 各度量的合计
        /// </summary>
        public Dictionary<string, decimal> Values { get; set; }
    }
}
