using System.Collections.Generic;

namespace Kingdee.K3.Mobile.Live.Core.CardModel.BillListCard
{
    /// <summary>
    /// 数据列表卡片：字段为列
    /// </summary>
    public class LiveBillListCard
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
        /// 数据行
        /// </summary>
        public List<LiveBillListData> Data { get; set; }
    }

    /// <summary>
    /// 数据列表行：字段名及其值
    /// </summary>
    public class LiveBillListData : Dictionary<string, object>
    {
    }
}
