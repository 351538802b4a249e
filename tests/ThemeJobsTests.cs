/*
 * Exercises the theme operations of LiveService4Mobile: the global config, a user's theme list
 * with its stored order and visibility, the theme store, and subscribing. Each test loads its own
 * data, and writes go into that DataCenter's rows and user settings, which later calls in the same
 * test read back. The order and visibility tests call GetMyThemeList first, because that call
 * stores the per-user order that the later changes act on.
 */
using Kingdee.K3.Core.Mobile.Objects;
using Kingdee.K3.Mobile.Live.Core.Enums;
using Kingdee.K3.Mobile.Live.Core.Objects;
using Kingdee.K3.Mobile.ServiceHelper;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static Kingdee.K3.Mobile.Live.Tests.TestData;

namespace Kingdee.K3.Mobile.Live.Tests
{
    public class ThemeJobsTests
    {
        [Fact]
        public void GlobalConfigGivesAreaKeyUserAndLive()
        {
            // The area key joins the data center Id with the user Id 100001 and a fixed suffix;
            // the Id is "data", taken from the file name data.json.
            Assert.Equal("data_100001_Galaxy_Live", Service(Load()).GetGlobalConfig()["area"]);
        }

        [Fact]
        public void TestAnswersParamateresNull()
        {
            var error = Assert.Throws<Kingdee.BOS.KDUserFriendlyException>(() => Service(Load()).Test());
            Assert.Equal((int)ErrorCode.Paramateres_Null, error.Code);
            // The message lists the names of the missing parameters.
            Assert.Contains("cardId,themeId", error.Message);
        }

        [Fact]
        public void MyThemeListLeavesOutUnsubscribedAndPrivateOnlySubscribedAndStoresOrder()
        {
            var service = Service(Load());
            List<ThemeOutput> themes = service.GetMyThemeList();

            // Theme 1003 does not appear for user 100001; the subscriber counts come back in the
            // same order as the themes.
            Assert.Equal(new long[] { 1001, 1002, 1005 }, themes.Select(x => x.Id));
            Assert.Equal(new[] { 2, 3, 1 }, themes.Select(x => x.SubscribeNumber));
            // The settings stored under this key hold one entry per listed theme, with Order
            // numbered from 1 in list order.
            MobileConfig<Dictionary<long, ThemeUserConfig>> stored = CommonServiceHelper.GetMobileUserConfig<Dictionary<long, ThemeUserConfig>>(service.Context, "DD67C879-B4B5-4D52-9579-699D35A5A97C");
            Assert.Equal(new[] { 1, 2, 3 }, new long[] { 1001, 1002, 1005 }.Select(x => stored.Value[x].Order));
        }

        [Fact]
        public void ThemeOrderMovesThemeAndRefusesMovesPastEitherEnd()
        {
            var service = Service(Load());
            service.GetMyThemeList();

            // Starting from 1001, 1002, 1005, moving 1001 two places right puts it after 1005.
            Assert.True(service.ChangeThemeOrder(1001, LiveEnums.MoveDirection.Right, 2));
            Assert.Equal(new long[] { 1002, 1005, 1001 }, service.GetMyThemeList().Select(x => x.Id));
            // 1001 is now last and 1002 first, so one more step right or left would run past an
            // end and is refused with code 104.
            Assert.Equal(104, Code(() => service.ChangeThemeOrder(1001, LiveEnums.MoveDirection.Right, 1)));
            Assert.Equal(104, Code(() => service.ChangeThemeOrder(1002, LiveEnums.MoveDirection.Left, 1)));
        }

        [Fact]
        public void HiddenThemeComesLastAndShowingBringsItBack()
        {
            var service = Service(Load());
            service.GetMyThemeList();

            service.ChangeThemeVisible(1001, false);
            List<ThemeOutput> themes = service.GetMyThemeList();
            // The hidden theme drops to the end while the others keep their relative order.
            Assert.Equal(new long[] { 1002, 1005, 1001 }, themes.Select(x => x.Id));
            Assert.False(themes.Last().IsShow);

            service.ChangeThemeVisible(1001, true);
            Assert.All(service.GetMyThemeList(), x => Assert.True(x.IsShow));
        }

        [Fact]
        public void ThemeStoreListsPublicThemesOfTheTypeByCount()
        {
            var service = Service(Load());

            List<ThemeStoreOutput> system = service.GetThemeStore(LiveEnums.ThemeType.SystemTheme);
            // Only system themes appear, ordered by subscriber count: 1002 with 3 comes before
            // 1001 with 2, and the private theme 1005 is absent.
            Assert.Equal(new long[] { 1002, 1001 }, system.Select(x => x.Id));
            Assert.Equal(new[] { 3, 2 }, system.Select(x => x.SubscribeNumber));
            Assert.All(system, x => Assert.True(x.IsSubscribe));

            // The single custom public theme is 1003; user 100001 has not subscribed to it, but
            // one other user has.
            ThemeStoreOutput custom = Assert.Single(service.GetThemeStore(LiveEnums.ThemeType.CustomTheme));
            Assert.Equal(1003, custom.Id);
            Assert.Equal("张三", custom.CreateBy);
            Assert.False(custom.IsSubscribe);
            Assert.Equal(1, custom.SubscribeNumber);
        }

        [Fact]
        public void SubscribingAndLeavingShowsInStoreAndPrivateThemeIsRefused()
        {
            var service = Service(Load());
            // Subscribing to the private theme 1005 is refused with code 104.
            Assert.Equal(104, Code(() => service.SubscribeThemes(1005, true)));

            service.SubscribeThemes(1003, true);
            ThemeStoreOutput theme = service.GetThemeStore(LiveEnums.ThemeType.CustomTheme).Single();
            Assert.True(theme.IsSubscribe);
            // Subscribing adds user 100001 to the count, taking it from 1 to 2, and leaving takes
            // it back to 1.
            Assert.Equal(2, theme.SubscribeNumber);

            service.SubscribeThemes(1003, false);
            theme = service.GetThemeStore(LiveEnums.ThemeType.CustomTheme).Single();
            Assert.False(theme.IsSubscribe);
            Assert.Equal(1, theme.SubscribeNumber);
        }

        [Fact]
        public void SubscribingDatesTheNewEntryRowAndKeepsEarlierDates()
        {
            var data = Load();
            Service(data).SubscribeThemes(1001, true);
            Service(data, 100002).SubscribeThemes(1003, false);

            // Subscribing appends a row to the theme's SubscribeUserEntry, and unsubscribing
            // appends one to UnsubscribeUserEntry; the rows already in the sample data keep their
            // dates.
            JArray subscribed = (JArray)data.Rows("LIVE_AnalysisTheme").Single(x => x.Value<long>("Id") == 1001)["SubscribeUserEntry"];
            JArray unsubscribed = (JArray)data.Rows("LIVE_AnalysisTheme").Single(x => x.Value<long>("Id") == 1003)["UnsubscribeUserEntry"];
            Assert.Equal(new DateTime(2026, 1, 10, 9, 0, 0), subscribed[0].Value<DateTime?>("SubscribeUserDate"));
            // The new row's date is set when the call runs, so only its presence is checked.
            Assert.NotNull(subscribed[1].Value<DateTime?>("SubscribeUserDate"));
            Assert.Equal(new DateTime(2026, 1, 20, 9, 0, 0), unsubscribed[0].Value<DateTime?>("UnSubscribeUserDate"));
            Assert.NotNull(unsubscribed[1].Value<DateTime?>("UnSubscribeUserDate"));
        }
    }
}
