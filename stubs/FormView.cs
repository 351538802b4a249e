// 宿主平台的替身（stand-in）：表单视图与模型、操作结果、移动服务基类、移动用户设置，只含 src/ 调用的成员。
using Kingdee.BOS;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.K3.Core.Mobile.Objects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Core.DynamicForm
{
    /// <summary>
    /// 表单视图
    /// </summary>
    public interface IDynamicFormView
    {
        /// <summary>
        /// 数据模型
        /// </summary>
        DynamicFormModel Model { get; }

        /// <summary>
        /// 业务信息
        /// </summary>
        BusinessInfo BusinessInfo { get; }

        /// <summary>
        /// 关闭视图
        /// </summary>
        void Close();
    }

    /// <summary>
    /// 表单数据模型：键名按宿主规则，分录键"FXxxEntry"即属性"XxxEntry"，字段键去掉F，Id字段赋Id时存为"XxxId_Id"
    /// </summary>
    public class DynamicFormModel
    {
        private DynamicObjectCollection lastEntry;

        /// <summary>
        /// 数据对象
        /// </summary>
        public DynamicObject DataObject { get; set; }

        /// <summary>
        /// 新增分录行
        /// </summary>
        public void CreateNewEntryRow(string entryKey)
        {
            lastEntry = DataObject.GetPropertyValue<DynamicObjectCollection>(entryKey.Substring(1), null);
            lastEntry.Add(new DynamicObject());
        }

        /// <summary>
        /// 分录行数
        /// </summary>
        public int GetEntryRowCount(string entryKey)
        {
            return DataObject.GetPropertyValue<DynamicObjectCollection>(entryKey.Substring(1), null).Count;
        }

        /// <summary>
        /// 给最后新增行所在分录的第row行赋值
        /// </summary>
        public void SetValue(string key, object value, int row)
        {
            // The platform's model finds the field's entity from the key. This stub instead writes
            // into the entry collection last passed to CreateNewEntryRow, so a SetValue before any
            // CreateNewEntryRow fails on a null collection.
            Set(lastEntry[row], key, value);
        }

        private static void Set(DynamicObject obj, string key, object value)
        {
            string name = key.Substring(1);
            obj[name.EndsWith("Id") && value is long ? name + "_Id" : name] = value;
        }
    }

    /// <summary>
    /// 操作结果
    /// </summary>
    public interface IOperationResult
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        bool IsSuccess { get; }

        /// <summary>
        /// 消息
        /// </summary>
        List<string> Messages { get; }
    }

    /// <summary>
    /// 操作结果
    /// </summary>
    public class OperationResult : IOperationResult
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// 消息
        /// </summary>
        public List<string> Messages { get; } = new List<string>();
    }
}

namespace Kingdee.BOS.Core.Bill
{
    /// <summary>
    /// 单据视图
    /// </summary>
    public interface IBillView : IDynamicFormView
    {
        /// <summary>
        /// 提交网络控制（替身中无作用）
        /// </summary>
        void CommitNetworkCtrl();
    }

    /// <summary>
    /// 单据视图：一行数据上的模型
    /// </summary>
    public class BillView : IBillView
    {
        /// <summary>
        /// 数据模型
        /// </summary>
        public DynamicFormModel Model { get; set; }

        /// <summary>
        /// 业务信息
        /// </summary>
        public BusinessInfo BusinessInfo { get; set; }

        /// <summary>
        /// 提交网络控制（替身中无作用）
        /// </summary>
        public void CommitNetworkCtrl()
        {
        }

        /// <summary>
        /// 关闭视图
        /// </summary>
        public void Close()
        {
        }
    }
}

namespace Kingdee.BOS.Mobile.Web.KDMA
{
    /// <summary>
    /// 移动服务基类
    /// </summary>
    public class KDMABaseService
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public KDMABaseService(Context context, System.Web.HttpContext webContext)
        {
            this.Context = context;
        }

        /// <summary>
        /// 上下文
        /// </summary>
        public Context Context { get; private set; }

        /// <summary>
        /// 打开Id对应数据的单据视图
        /// </summary>
        protected IDynamicFormView OpenWebView(Context ctx, FormMetadata metadata, long id)
        {
            QueryBuilderParemeter para = new QueryBuilderParemeter() { FormId = metadata.BusinessInfo.FormId, FilterClauseWihtKey = "FID = @FID" };
            para.SqlParams.Add(new SqlParam("@FID", KDDbType.Int64, id));
            DynamicObject dataObject = BusinessDataServiceHelper.Load(ctx, metadata.BusinessInfo.GetDynamicObjectType(), para).FirstOrDefault();
            if (dataObject == null)
            {
                throw new InvalidOperationException(string.Format("数据不存在，Id：{0}", id));
            }
            return new BillView() { BusinessInfo = metadata.BusinessInfo, Model = new DynamicFormModel() { DataObject = dataObject } };
        }
    }
}

namespace Kingdee.K3.Core.Mobile.Objects
{
    /// <summary>
    /// 移动用户设置
    /// </summary>
    public class MobileConfig<T>
    {
        /// <summary>
        /// 设置键
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// 用户Id
        /// </summary>
        public long UserId { get; set; }

        /// <summary>
        /// 设置值
        /// </summary>
        public T Value { get; set; }
    }
}

namespace Kingdee.K3.Core.Mobile.Utils
{
    /// <summary>
    /// 移动业务工具
    /// </summary>
    public static class MobBusinessUtils
    {
        /// <summary>
        /// 操作结果的错误消息
        /// </summary>
        public static string GetErrMsgFromOperationResult(string prefix, IOperationResult result)
        {
            return prefix + string.Join("；", result.Messages);
        }
    }
}

namespace Kingdee.K3.Mobile.ServiceHelper
{
    /// <summary>
    /// 移动公共服务：每个用户每个键一份设置，以JSON保存
    /// </summary>
    public static class CommonServiceHelper
    {
        /// <summary>
        /// 取当前用户的设置（副本），没有时为null
        /// </summary>
        public static MobileConfig<T> GetMobileUserConfig<T>(Context ctx, string key)
        {
            string json;
            return ctx.DataCenter.Settings.TryGetValue(ctx.UserId + "_" + key, out json) ? JsonConvert.DeserializeObject<MobileConfig<T>>(json) : null;
        }

        /// <summary>
        /// 保存设置
        /// </summary>
        public static bool SetMobileUserConfig<T>(Context ctx, MobileConfig<T> config)
        {
            ctx.DataCenter.Settings[config.UserId + "_" + config.Key] = JsonConvert.SerializeObject(config);
            return true;
        }
    }
}
