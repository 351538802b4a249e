/*
 * Builds an exception whose message comes from a fixed table keyed by ErrorCode, with any
 * arguments formatted into it, and keeps the code. The table covers the four ErrorCode members. A
 * code missing from it would throw KeyNotFoundException inside the constructor.
 */
using Kingdee.K3.Mobile.Live.Core.Enums;
using System;
using System.Collections.Generic;

namespace Kingdee.K3.Mobile.Live.Core.Helper
{
    /// <summary>
    /// Live异常：错误代码及其消息
    /// </summary>
    public class LiveException : Exception
    {
        /// <summary>
        /// Paramateres_Null expects one argument: new[] { "cardId" } gives "参数cardId不能为空，请检查。".
        /// Without arguments, string.Format throws FormatException for that entry.
        /// </summary>
        private static readonly Dictionary<ErrorCode, string> Messages = new Dictionary<ErrorCode, string>()
        {
            { ErrorCode.Interface_Param_Null, "接口参数不能为空，请检查。" },
            { ErrorCode.Paramateres_Null, "参数{0}不能为空，请检查。" },
            { ErrorCode.VetifyPermissionFailed, "没有该主题的权限，请检查。" },
            { ErrorCode.System_Error, "系统错误。" }
        };

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="errorCode">错误代码</param>
        public LiveException(ErrorCode errorCode) : this(errorCode, new string[0])
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="errorCode">错误代码</param>
        /// <param name="args">消息参数</param>
        public LiveException(ErrorCode errorCode, string[] args) : base(string.Format(Messages[errorCode], args))
        {
            this.LiveErrorCode = errorCode;
        }

        /// <summary>
        /// 错误代码
        /// </summary>
        public ErrorCode LiveErrorCode { get; private set; }
    }
}
