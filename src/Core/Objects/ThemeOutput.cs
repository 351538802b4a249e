namespace Kingdee.K3.Mobile.Live.Core.Objects
{
    /// <summary>
    /// 我的主题列表项
    /// </summary>
    public class ThemeOutput
    {
        /// <summary>
        /// 主题Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 包含卡片数
        /// </summary>
        public int ContainCardNumber { get; set; }

        /// <summary>
        /// 订阅人数
        /// </summary>
        public int SubscribeNumber { get; set; }

        /// <summary>
        /// 是否显示在首页
        /// </summary>
        public bool IsShow { get; set; }
    }

    /// <summary>
    /// 主题商店项
    /// </summary>
    public class ThemeStoreOutput
    {
        /// <summary>
        /// 主题Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 编码
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// 包含卡片数
        /// </summary>
        public int ContainCardNumber { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Describe { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public string CreateBy { get; set; }

        /// <summary>
        /// 当前用户是否已订阅
        /// </summary>
        public bool IsSubscribe { get; set; }

        /// <summary>
        /// 订阅人数
        /// </summary>
        public int SubscribeNumber { get; set; }
    }
}
