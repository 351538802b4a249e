// 宿主平台的替身（stand-in）：动态对象、表单元数据、查询参数与业务数据服务（内存数据中心上的读和写），只含 src/ 调用的成员。
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Kingdee.BOS.Orm.DataEntity
{
    /// <summary>
    /// 动态对象：按名称（不分大小写）保存属性
    /// </summary>
    public class DynamicObject : Dictionary<string, object>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public DynamicObject() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// 由JSON构造：对象为动态对象，数组为分录集合
        /// </summary>
        public static object FromJson(JToken token)
        {
            if (token is JObject)
            {
                DynamicObject obj = new DynamicObject();
                foreach (JProperty property in ((JObject)token).Properties())
                {
                    obj[property.Name] = FromJson(property.Value);
                }
                return obj;
            }
            if (token is JArray)
            {
                DynamicObjectCollection rows = new DynamicObjectCollection();
                rows.AddRange(token.Select(x => (DynamicObject)FromJson(x)));
                return rows;
            }
            return ((JValue)token).Value;
        }
    }

    /// <summary>
    /// 动态对象集合（分录）
    /// </summary>
    public class DynamicObjectCollection : List<DynamicObject>
    {
    }

    /// <summary>
    /// 动态对象类型
    /// </summary>
    public class DynamicObjectType
    {
        /// <summary>
        /// 表单Id
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// 动态对象取值扩展
    /// </summary>
    public static class DynamicObjectExtensions
    {
        /// <summary>
        /// 取属性值，转换为T；没有时返回默认值
        /// </summary>
        public static T GetPropertyValue<T>(this DynamicObject obj, string name, T defaultValue)
        {
            object value;
            if (obj == null || !obj.TryGetValue(name, out value) || value == null)
            {
                return defaultValue;
            }
            return value is T ? (T)value : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 取引用属性的子属性值
        /// </summary>
        public static T GetChildPropertyValue<T>(this DynamicObject obj, string name, string childName, T defaultValue)
        {
            return obj.GetPropertyValue<DynamicObject>(name, null).GetPropertyValue(childName, defaultValue);
        }
    }
}

namespace Kingdee.BOS.Core.SqlBuilder
{
    /// <summary>
    /// 查询参数
    /// </summary>
    public class QueryBuilderParemeter
    {
        /// <summary>
        /// 表单Id
        /// </summary>
        public string FormId { get; set; }

        /// <summary>
        /// 过滤条件：以AND连接的"F字段 = 值"，值为带引号的常量或SQL参数名
        /// </summary>
        public string FilterClauseWihtKey { get; set; }

        /// <summary>
        /// SQL参数
        /// </summary>
        public List<SqlParam> SqlParams { get; } = new List<SqlParam>();

        /// <summary>
        /// 只看已审核（替身中无作用）
        /// </summary>
        public bool IsShowApproved { get; set; }

        /// <summary>
        /// 只看未禁用（替身中无作用）
        /// </summary>
        public bool IsShowUsed { get; set; }

        /// <summary>
        /// 需要数据权限（替身中无作用）
        /// </summary>
        public bool RequiresDataPermission { get; set; }
    }
}

namespace Kingdee.BOS.Core.Metadata
{
    /// <summary>
    /// 表单元数据
    /// </summary>
    public class FormMetadata
    {
        /// <summary>
        /// 业务信息
        /// </summary>
        public BusinessInfo BusinessInfo { get; set; }
    }

    /// <summary>
    /// 业务信息
    /// </summary>
    public class BusinessInfo
    {
        /// <summary>
        /// 表单Id
        /// </summary>
        public string FormId { get; set; }

        /// <summary>
        /// 动态对象类型
        /// </summary>
        public DynamicObjectType GetDynamicObjectType()
        {
            return new DynamicObjectType() { Name = FormId };
        }
    }

    /// <summary>
    /// 表单元数据缓存
    /// </summary>
    public static class FormMetaDataCache
    {
        /// <summary>
        /// 取表单元数据
        /// </summary>
        public static FormMetadata GetCachedFormMetaData(Context ctx, string formId)
        {
            // The platform's cache returns the form's loaded metadata. This stub instead builds
            // new metadata on every call, holding only the form Id and nothing about the form's
            // fields.
            return new FormMetadata() { BusinessInfo = new BusinessInfo() { FormId = formId } };
        }
    }
}

namespace Kingdee.BOS.ServiceHelper
{
    /// <summary>
    /// 业务数据服务：读写数据中心的行
    /// </summary>
    public static class BusinessDataServiceHelper
    {
        /// <summary>
        /// 读取表单中符合过滤条件的行，每次读出新的对象
        /// </summary>
        public static DynamicObject[] Load(Context ctx, DynamicObjectType type, QueryBuilderParemeter para)
        {
            // The platform hands the filter clause to SQL. This stub only reads "F<column> =
            // value" terms joined by AND: it cuts the first character off each column and trims
            // quotes from constants. Any other condition is dropped or misread.
            var terms = Regex.Split(para.FilterClauseWihtKey ?? "", @"\bAND\b", RegexOptions.IgnoreCase)
                .Select(x => x.Split('=')).Where(x => x.Length == 2)
                .Select(x => new
                {
                    Column = x[0].Trim().Substring(1),
                    Value = x[1].Trim().StartsWith("@") ? para.SqlParams.First(p => p.Name == x[1].Trim()).Value : x[1].Trim().Trim('\'')
                }).ToList();
            return ctx.DataCenter.Rows(para.FormId).Select(x => (DynamicObject)DynamicObject.FromJson(x))
                .Where(row => terms.All(t => Text(row.GetPropertyValue<object>(t.Column, null)) == Text(t.Value))).ToArray();
        }

        /// <summary>
        /// 用对象覆盖同Id的行
        /// </summary>
        public static IOperationResult Save(Context ctx, BusinessInfo businessInfo, DynamicObject dataObject, object option, string operationNumber)
        {
            List<JObject> rows = ctx.DataCenter.Rows(businessInfo.FormId);
            int index = rows.FindIndex(x => x.Value<long>("Id") == dataObject.GetPropertyValue<long>("Id", 0));
            if (index < 0)
            {
                return new OperationResult() { IsSuccess = false, Messages = { "数据不存在" } };
            }
            rows[index] = JObject.FromObject(dataObject);
            return new OperationResult() { IsSuccess = true };
        }

        private static string Text(object value)
        {
            return value is bool ? ((bool)value ? "1" : "0") : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// 系统时间服务
    /// </summary>
    public static class TimeServiceHelper
    {
        /// <summary>
        /// 取系统时间
        /// </summary>
        public static DateTime GetSystemDateTime(Context ctx)
        {
            return DateTime.Now;
        }
    }
}
