/*
 * Helpers for the tests: Load parses data.json beside the test binaries afresh on each call, so
 * tests never share changes; Service makes the service for a user, 100001 by default; Code returns
 * the error code that a call must throw.
 */
using Kingdee.BOS;
using Kingdee.K3.Mobile.Live.WebApi.ServicesStub;
using System;
using System.IO;
using Xunit;

namespace Kingdee.K3.Mobile.Live.Tests
{
    /// <summary>
    /// 每个测试各自的样例数据副本，以及宿主创建服务的方式
    /// </summary>
    internal static class TestData
    {
        public static DataCenter Load()
        {
            return DataCenter.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"));
        }

        public static LiveService4Mobile Service(DataCenter dataCenter, long userId = 100001)
        {
            return new LiveService4Mobile(new Context(dataCenter, userId), null);
        }

        public static int Code(Action call)
        {
            return Assert.Throws<KDUserFriendlyException>(call).Code;
        }
    }
}
