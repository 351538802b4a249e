using System;
using System.Linq;

namespace Kingdee.K3.Mobile.Live.Core.Objects
{
    /// <summary>
    /// 用户的主题信息
    /// </summary>
    public class ThemeInfo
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
        /// 标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 包含卡片数
        /// </summary>
        public int ContainCardNumber { get; set; }

        /// <summary>
        /// 是否公开
        /// </summary>
        public bool Public { get; set; }

        /// <summary>
        /// 用户排序，-1为用户设置中尚无
        /// </summary>
        public int Order { get; set; } = -1;

        /// <summary>
        /// 是否隐藏
        /// </summary>
        public bool Hide { get; set; }

        /// <summary>
        /// 隐藏时间
        /// </summary>
        public DateTime? HideTime { get; set; }

        /// <summary>
        /// 分配给用户的时间
        /// </summary>
        public DateTime? AllocateUserTime { get; set; }

        /// <summary>
        /// 用户订阅的时间
        /// </summary>
        public DateTime? SubscribeTime { get; set; }

        /// <summary>
        /// 订阅人数
        /// </summary>
        public int SubscribeNumber { get; set; }

        /// <summary>
        /// 用户已分配或已订阅
        /// </summary>
        public bool Subscribe
        {
            get { return AllocateUserTime.HasValue || SubscribeTime.HasValue; }
        }

        /// <summary>
        /// 主题到达用户的时间：分配与订阅时间中较早的
        /// </summary>
        public DateTime? OrderTime
        {
            get { return new[] { AllocateUserTime, SubscribeTime }.Min(); }
        }
    }

    /// <summary>
    /// 用户的主题设置
    /// </summary>
    public class ThemeUserConfig
    {
        /// <summary>
        /// 主题Id
        /// </summary>
        public long ThemeId { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// 是否隐藏
        /// </summary>
        public bool Hide { get; set; }

        /// <summary>
        /// 隐藏时间
        /// </summary>
        public DateTime? HideTime { get; set; }
    }
}
