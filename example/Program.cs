/*
 * Runs a line-driven host over LiveService4Mobile. It loads the data file, builds a context for
 * the given user and one service, then reads standard input until it ends. Each nonblank line
 * names a public method of the service, optionally followed by a JSON array of arguments. The
 * method is found by reflection and each parameter is converted from its array element. The result
 * is written as one JSON line; if the invoked method throws, the inner exception's code and
 * message are written instead.
 */
using Kingdee.BOS;
using Kingdee.K3.Mobile.Live.WebApi.ServicesStub;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Reflection;

namespace Kingdee.K3.Mobile.Live.Example
{
    /// <summary>
    /// 宿主的角色：装载数据，为用户创建上下文和服务，每行调用一个方法（方法名 JSON参数数组），输出JSON结果
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// 入口：参数为数据文件和用户Id
        /// </summary>
        public static void Main(string[] args)
        {
            Context ctx = new Context(DataCenter.Load(args[0]), long.Parse(args[1]));
            LiveService4Mobile service = new LiveService4Mobile(ctx, null);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                string[] call = line.Trim().Split(new[] { ' ' }, 2);
                JArray json = call.Length > 1 ? JArray.Parse(call[1]) : new JArray();
                MethodInfo method = typeof(LiveService4Mobile).GetMethod(call[0]);
                try
                {
                    // Arguments bind by position. For a method (string a, int b), the line M ["x",
                    // 3] converts json[0] to string and json[1] to int. Array elements beyond the
                    // parameter count are ignored.
                    object[] arguments = method.GetParameters().Select((x, i) => json[i].ToObject(x.ParameterType)).ToArray();
                    Console.WriteLine(JsonConvert.SerializeObject(method.Invoke(service, arguments)));
                }
                catch (TargetInvocationException ex)
                {
                    KDUserFriendlyException error = ex.InnerException as KDUserFriendlyException;
                    Console.WriteLine(JsonConvert.SerializeObject(new { code = error == null ? (int?)null : error.Code, message = ex.InnerException.Message }));
                }
            }
        }
    }
}
