/*
 * Exercises the card operations of LiveService4Mobile through xUnit against sample data read from
 * data.json. Every test loads its own DataCenter, so any static data that GetCard stores, and any
 * card data that GetCardList later shows, stays within that test. The report checks all go through
 * AssertSums. It expects the same three customer rows whether they come from the returned card,
 * from the stored static data or from a theme card list.
 */
using Kingdee.BOS;
using Kingdee.K3.Mobile.Live.Core.CardModel.BillListCard;
using Kingdee.K3.Mobile.Live.Core.CardModel.ReportCard;
using Kingdee.K3.Mobile.Live.Core.CardModel.ThemeCard;
using Kingdee.K3.Mobile.Live.Core.Config;
using Kingdee.K3.Mobile.Live.Core.Enums;
using Kingdee.K3.Mobile.Live.Core.Params;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static Kingdee.K3.Mobile.Live.Tests.TestData;

namespace Kingdee.K3.Mobile.Live.Tests
{
    public class CardJobsTests
    {
        /// <summary>
        /// Report card 2001 requested inside theme 1001; every test that uses it expects the
        /// customer sums checked by AssertSums.
        /// </summary>
        private static readonly ReportCardQueryParams SalesCard = new ReportCardQueryParams() { CardId = "2001", ThemeId = "1001" };

        /// <summary>
        /// Whole sequences are compared, so the rows must be exactly these three customers in this
        /// order, with the Amount and Qty values at matching positions.
        /// </summary>
        private static void AssertSums(List<LiveReportData> data)
        {
            Assert.Equal(new object[] { "华东公司", "华南公司", "华北公司" }, data.Select(x => x.Name));
            Assert.Equal(new[] { 1500.5m, 899.5m, 500m }, data.Select(x => x.Values["Amount"]));
            Assert.Equal(new[] { 13m, 5m, 5m }, data.Select(x => x.Values["Qty"]));
        }

        /// <summary>
        /// Reads what was stored for card 2001 by building a fresh config as user 100001, the same
        /// user that Service uses by default.
        /// </summary>
        private static string StaticData(DataCenter dataCenter)
        {
            return new ReportCardConfig("2001", new Context(dataCenter, 100001), false).StaticData;
        }

        [Fact]
        public void GetCardSumsByDimensionAndSavesStaticData()
        {
            DataCenter dataCenter = Load();
            var result = Service(dataCenter).GetCard(SalesCard);

            Assert.Equal("客户销售额", result.option.cardTitle);
            AssertSums(((LiveReportCard)result.card).Data);
            // The stored static data is JSON of the same rows, so deserializing it must give the
            // sums the card returned.
            AssertSums(Newtonsoft.Json.JsonConvert.DeserializeObject<List<LiveReportData>>(StaticData(dataCenter)));
        }

        [Fact]
        public void GetCardSimpleSumsTheSameAndSavesNothing()
        {
            DataCenter dataCenter = Load();
            AssertSums(((LiveReportCard)Service(dataCenter).GetCardSimple(SalesCard).card).Data);
            // An empty string here means GetCardSimple stored no static data for the card.
            Assert.Equal("", StaticData(dataCenter));
        }

        [Fact]
        public void GetCardFrameGivesFieldsWithoutData()
        {
            var result = Service(Load()).GetCardFrame("1001", "2001");
            var card = (LiveReportCard)result.card;

            Assert.Equal("客户销售额", result.option.cardTitle);
            Assert.Equal(new[] { "Customer", "Amount", "Qty" }, card.Fields);
            Assert.Null(card.Data);
        }

        [Fact]
        public void GetBillListGivesSourceRowsReducedToFields()
        {
            var card = (LiveBillListCard)Service(Load()).GetBillList(new BillListCardQueryParams() { CardId = "2002" }).card;

            Assert.Equal(new[] { "SO001", "SO002", "SO003", "SO004", "SO005" }, card.Data.Select(x => x["BillNo"]));
            // Each row keeps only the configured fields, and its keys must come in this order.
            Assert.All(card.Data, x => Assert.Equal(new[] { "BillNo", "Customer", "Amount" }, x.Keys));
        }

        [Fact]
        public void CardJobsAnswerBadRequestsWithErrorCodes()
        {
            DataCenter dataCenter = Load();
            var service = Service(dataCenter);

            Assert.Equal((int)ErrorCode.Interface_Param_Null, Code(() => service.GetCard(null)));
            Assert.Equal((int)ErrorCode.Paramateres_Null, Code(() => service.GetBillList(new BillListCardQueryParams() { CardId = "" })));
            Assert.Equal((int)ErrorCode.Paramateres_Null, Code(() => service.GetCardSimple(new ReportCardQueryParams() { CardId = "2001", ThemeId = "" })));
            // User 100003 asks for a frame in theme 1005, and the refusal is a permission error,
            // not a missing-parameter one.
            Assert.Equal((int)ErrorCode.VetifyPermissionFailed, Code(() => Service(dataCenter, 100003).GetCardFrame("1005", "2001")));
            Assert.Equal((int)ErrorCode.VetifyPermissionFailed, Code(() => service.GetCard(new ReportCardQueryParams() { CardId = "2001", ThemeId = "9999" })));
            // Theme 1003 exists, but user 100001 has not subscribed to it (ThemeJobsTests finds
            // IsSubscribe false for it), so it fails the same permission check as the unknown
            // theme 9999.
            Assert.Equal((int)ErrorCode.VetifyPermissionFailed, Code(() => service.GetCard(new ReportCardQueryParams() { CardId = "2001", ThemeId = "1003" })));
            // An unknown card Id passes the parameter checks and comes back as a system error
            // instead.
            Assert.Equal((int)ErrorCode.System_Error, Code(() => service.GetBillList(new BillListCardQueryParams() { CardId = "9" })));
        }

        [Fact]
        public void GetCardListFrameListsThemeCardsWithTitles()
        {
            var card = (LiveThemeCard)Service(Load()).GetCardListFrame("1005").card;

            Assert.Equal(new[] { "2002", "2001" }, card.Cards.Select(x => x.CardId));
            Assert.Equal(new[] { "订单列表", "客户销售额" }, card.Cards.Select(x => x.Title));
        }

        [Fact]
        public void GetCardListShowsCardDataOnlyAfterGetCard()
        {
            var service = Service(Load());
            Assert.All(((LiveThemeCard)service.GetCardList("1001").card).Cards, x => Assert.Null(x.Data));

            service.GetCard(SalesCard);
            List<LiveThemeData> cards = ((LiveThemeCard)service.GetCardList("1001").card).Cards;
            AssertSums(cards[0].Data);
            // Only card 2001 was fetched, so the other card of theme 1001 still has no data; the
            // first entry of the list is expected to be card 2001.
            Assert.Null(cards[1].Data);
            Assert.Equal((int)ErrorCode.Paramateres_Null, Code(() => service.GetCardList("")));
        }
    }
}
