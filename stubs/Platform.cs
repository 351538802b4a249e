// 宿主平台的替身（stand-in）：上下文、数据中心、异常、SQL参数、JSON对象、日志与后台任务队列，只含 src/ 调用的成员。
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Kingdee.BOS
{
    /// <summary>
    /// 上下文：某数据中心里的某个用户
    /// </summary>
    public class Context
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dataCenter">数据中心</param>
        /// <param name="userId">用户Id</param>
        public Context(DataCenter dataCenter, long userId)
        {
            this.DataCenter = dataCenter;
            this.UserId = userId;
        }

        /// <summary>
        /// 用户Id
        /// </summary>
        public long UserId { get; private set; }

        /// <summary>
        /// 数据中心
        /// </summary>
        public DataCenter DataCenter { get; private set; }

        /// <summary>
        /// 区域缓存键：数据中心Id
        /// </summary>
        public string GetAreaCacheKey()
        {
            return DataCenter.Id;
        }
    }

    /// <summary>
    /// 数据中心：按表单Id保存的行（JSON）和用户设置，存于内存
    /// </summary>
    public class DataCenter
    {
        /// <summary>
        /// 数据中心Id
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// 用户设置（JSON），键为"用户Id_设置键"
        /// </summary>
        public Dictionary<string, string> Settings = new Dictionary<string, string>();

        private Dictionary<string, List<JObject>> forms = new Dictionary<string, List<JObject>>();

        /// <summary>
        /// 从JSON文件装载数据中心：每个表单Id对应一个行数组，数据中心Id为文件名
        /// </summary>
        public static DataCenter Load(string path)
        {
            DataCenter dataCenter = new DataCenter() { Id = Path.GetFileNameWithoutExtension(path) };
            foreach (JProperty form in JObject.Parse(File.ReadAllText(path)).Properties())
            {
                dataCenter.forms[form.Name] = form.Value.Children<JObject>().ToList();
            }
            return dataCenter;
        }

        /// <summary>
        /// 表单的所有行
        /// </summary>
        public List<JObject> Rows(string formId)
        {
            List<JObject> rows;
            return forms.TryGetValue(formId, out rows) ? rows : new List<JObject>();
        }
    }

    /// <summary>
    /// 用户友好异常：宿主把代码和消息报告给客户端
    /// </summary>
    public class KDUserFriendlyException : Exception
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public KDUserFriendlyException(int code, string message) : base(message)
        {
            this.Code = code;
        }

        /// <summary>
        /// 错误代码
        /// </summary>
        public int Code { get; private set; }
    }

    /// <summary>
    /// 数据库类型
    /// </summary>
    public enum KDDbType
    {
        String,
        Int64
    }

    /// <summary>
    /// SQL参数
    /// </summary>
    public class SqlParam
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public SqlParam(string name, KDDbType dbType, object value)
        {
            this.Name = name;
            this.DbType = dbType;
            this.Value = value;
        }

        /// <summary>
        /// 参数名
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 类型
        /// </summary>
        public KDDbType DbType { get; private set; }

        /// <summary>
        /// 值
        /// </summary>
        public object Value { get; private set; }
    }
}

namespace Kingdee.BOS.JSON
{
    /// <summary>
    /// JSON对象
    /// </summary>
    public class JSONObject : Dictionary<string, object>
    {
    }
}

namespace Kingdee.BOS.Log
{
    /// <summary>
    /// 日志：写到标准错误
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// 记录错误
        /// </summary>
        public static void Error(string module, string message, Exception exception)
        {
            Console.Error.WriteLine("[{0}] {1} {2}", module, message, exception);
        }
    }
}

namespace Kingdee.BOS.KDThread
{
    /// <summary>
    /// 后台任务队列：这里立即执行
    /// </summary>
    public static class MainWorker
    {
        /// <summary>
        /// 加入任务队列
        /// </summary>
        public static void AddToQueueTask<T>(Func<T> task, Action<T> callback, Context ctx)
        {
            // Runs the task and then the callback on the calling thread before returning, unlike
            // the platform's MainWorker, which queues the task for a background worker; so here,
            // code after the call already sees the callback's effects.
            T result = task();
            if (callback != null)
            {
                callback(result);
            }
        }
    }
}
