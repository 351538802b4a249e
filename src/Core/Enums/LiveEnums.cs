namespace Kingdee.K3.Mobile.Live.Core.Enums
{
    /// <summary>
    /// Live枚举
    /// </summary>
    public static class LiveEnums
    {
        /// <summary>
        /// 主题移动方向
        /// </summary>
        public enum MoveDirection
        {
            Left,
            Right
        }

        /// <summary>
        /// 主题类型
        /// </summary>
        public enum ThemeType
        {
            /// <summary>
            /// 系统预置主题
            /// </summary>
            SystemTheme,

            /// <summary>
            /// 自定义主题
            /// </summary>
            CustomTheme
        }

        /// <summary>
        /// 排序方向
        /// </summary>
        public enum SortDerection
        {
            Ascending,
            Descending
        }

        /// <summary>
        /// 钻取排序类型："升序"或者"降序"
        /// </summary>
        public enum DrillDownOrderType
        {
            Ascending,
            Descending
        }
    }

    /// <summary>
    /// 错误代码：客户端收到的代码
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// 接口参数为空
        /// </summary>
        Interface_Param_Null = 201,

        /// <summary>
        /// 参数为空
        /// </summary>
        Paramateres_Null = 202,

        /// <summary>
        /// 权限校验失败
        /// </summary>
        VetifyPermissionFailed = 403,

        /// <summary>
        /// 系统错误
        /// </summary>
        System_Error = 500
    }
}
