/*
 * End-to-end tests of the shop, the packages and the exchange shops, driven through Play as in the
 * other host tests. Canned replies are read and rewritten in the data folder with Read and Write
 * before the request that needs them. PayNext lets the test approve a single purchase, so each
 * test can check both paths. Without it, a paid purchase is refused and no purchase request is
 * sent. With it, the purchase goes through and the transaction id appears in the request.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json.Nodes;
using Xunit;

namespace Game.Tests
{
    public class ShopTests : HostWorld
    {
        /// <summary>
        /// Paths of the shop and lobby controllers, plus the command that confirms an alert dialog.
        /// </summary>
        const string Shop = "UI Root/Camera/Controllers/Shop/", Main = "UI Root/Camera/Controllers/Main/", Yes = "click UI Root/UIAlert/UIGrid/Btn_Confirm";

        // The test's own payment: the running program's billing stand-in lets the next purchase through.
        void PayNext(string transaction)
        {
            // The host object is private to HostWorld, so reflection is used to read it.
            object host = typeof(HostWorld).GetField("host", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
            // The program runs in its own AssemblyLoadContext, so the Stubs assembly has to be
            // found there. Loading it from the test's own context would give a separate copy with
            // separate state.
            Assembly stubs = AssemblyLoadContext.GetLoadContext(host.GetType().Assembly).Assemblies.First(a => a.GetName().Name == "Stubs");
            // Must be called before the click that starts the purchase it is meant for.
            stubs.GetType("StoreBilling").GetMethod("PayNext").Invoke(null, new object[] { transaction });
        }

        JsonNode Read(string file) { return JsonNode.Parse(File.ReadAllText(Path.Combine(Data, file))); }
        /// <summary>
        /// Takes either a JsonNode, which is serialised, or a raw JSON string. Any other type fails
        /// on the cast.
        /// </summary>
        void Write(string file, object json) { File.WriteAllText(Path.Combine(Data, file), json is JsonNode n ? n.ToJsonString() : (string)json); }

        [Fact]
        public void UnpaidGemPurchaseGrantsNothing()
        {
            ToLobby();
            string screen = Play("click UI Root/Camera/NavBar/BottomBar/Shop", "wait 2", "click " + Shop + "GemList/Grid/Cell 0", "wait 1", "screen");
            Assert.Contains("UI Root/UIAlert/Message: The purchase was not completed.", screen);
            // The gem count stays at its starting 300, and no purchase request reaches the server.
            Assert.Contains("TopBar/Gems: 300", screen);
            Assert.DoesNotContain(Requests(), r => r.StartsWith("api/mall/purchase"));
        }

        [Fact]
        public void GemsPaidInTheTestArrive()
        {
            JsonNode me = Read("init.json")["me"];
            me["gems"] = 360;
            me["meta"]["purchase_gem_count"] = 1;
            // DeepClone is needed because a System.Text.Json node can belong to only one parent,
            // and me still belongs to the parsed init document.
            Write("mall/purchase_gem.json", new JsonObject { ["me"] = me.DeepClone() });
            ToLobby();
            Assert.Contains("Cell 0/extraDescritionLabel: First purchase bonus:\\n60 gems", Play("click UI Root/Camera/NavBar/BottomBar/Shop", "wait 2", "screen"));
            PayNext("tx-1");
            string screen = Play("click " + Shop + "GemList/Grid/Cell 0", "wait 2", "screen");
            Assert.Contains("api/mall/purchase_gem id=1&transaction_id=tx-1", Requests());
            Assert.Contains("TopBar/Gems: 360", screen);
            // With purchase_gem_count now 1, the first-purchase bonus text disappears from the gem
            // cell.
            Assert.DoesNotContain("extraDescritionLabel", screen);
        }

        [Fact]
        public void StarterPackIsDeliveredOnlyWhenPaid()
        {
            ToLobby();
            string detail = Main + "PackageDetail(Clone)/Board/";
            Play("click " + Main + "TopLeft/1.First Pay", "wait 2", "click " + detail + "Buy", "wait 1", Yes);
            // The first Buy is confirmed without a payment, so no purchase request is made.
            Assert.DoesNotContain(Requests(), r => r.StartsWith("api/mall/purchase"));
            // The record now reports package 1 as bought. This makes the First Pay entry disappear
            // after the rewards popup is closed.
            Write("mall/get_user_package_record.json", "{\"purchased_package_id_0\":1}");
            PayNext("tx-2");
            string rewards = Play("click " + detail + "Buy", "wait 3", "screen");
            Assert.Contains("api/mall/purchase_package id=1&transaction_id=tx-2", Requests());
            Assert.Contains(Main + "PackageRewards(Clone)/Board/List/Grid/Cell 0/Amount: 100", rewards);
            Assert.DoesNotContain("1.First Pay", Play("click " + Main + "PackageRewards(Clone)/Board/Close", "wait 2", "screen"));
        }

        [Fact]
        public void PackagesOnSaleFollowTimeLevelUnlockAndRecord()
        {
            JsonNode settings = Read("system/get_item_settings.json");
            // Five packages: 2 needs level 20, 3 needs package 1 bought, 4 ended long ago at time
            // 1000, and 5 ends 19800 s from now.
            settings["item_setting"]["mall_package_settings"] = JsonNode.Parse("{\"1\":{\"id\":1,\"price\":1},\"2\":{\"id\":2,\"price\":2,\"level_requirement\":20},"
                + "\"3\":{\"id\":3,\"price\":3,\"unlocked_by\":1},\"4\":{\"id\":4,\"price\":4,\"end_time\":1000},\"5\":{\"id\":5,\"price\":5,\"end_time\":"
                + (DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 19800) + "}}");
            Write("system/get_item_settings.json", settings);
            string list = Shop + "PackageList(Clone)/View/Grid/";
            string[] packages = { "click UI Root/Camera/NavBar/BottomBar/Shop", "wait 2", "click " + Shop + "Packages", "wait 2" };
            ToLobby();
            Assert.Contains(Main + "TopLeft/1.First Pay", Screen());
            // Before the purchase, two banners are listed, Cell 0 and Cell 1, and there is no Cell
            // 2.
            Assert.Contains("Cell 1: package_banner", Play(packages.Append("screen").ToArray()));
            Assert.DoesNotContain("Cell 2: package_banner", Screen());
            string detail = Play("click " + list + "Cell 1", "wait 2", "screen");
            Assert.Contains("Buy/Price: ¥5.00", detail);
            // 19800 s is 5 h 30 min. A few seconds pass before the detail opens, so the countdown
            // reads 05:29.
            Assert.Contains("timeLeftLabel: Time left: [EC2E0E]05:29:", detail);

            Write("mall/get_user_package_record.json", "{\"purchased_package_id_0\":1}");
            // A new run is started so the package record is read again from the rewritten reply.
            Start();
            ToLobby();
            Assert.DoesNotContain("1.First Pay", Screen());
            Play(packages);
            // Package 1 is gone and package 3, now unlocked by it, is listed first at ¥3.00. The
            // list still holds only two entries.
            Assert.Contains("Buy/Price: ¥3.00", Play("click " + list + "Cell 0", "wait 2", "screen"));
            Assert.DoesNotContain("Cell 2: package_banner", Screen());
        }

        [Fact]
        public void ProgressionPackIsBoughtWithGems()
        {
            ToLobby();
            string pack = Main + "ProgressionDetailPopup(Clone)/Board/Details/Current/Package/";
            string screen = Play("click UI Root/Camera/NavBar/TopBar/Name", "wait 2", "click UI Root/Camera/Profile(Clone)/Info/Progression", "wait 2", "screen");
            Assert.Contains(pack + "Name: Rank 1 Pack", screen);
            Assert.Contains(pack + "Buy/Cost: 100", screen);
            Assert.Contains("UIAlert/Message: Thank you for your purchase!", Play("click " + pack + "Buy", "wait 2", "screen"));
            // Paid in gems, so the request carries an empty transaction id and PayNext is not
            // needed.
            Assert.Contains("api/mall/purchase_package id=3&transaction_id=", Requests());
            // After the alert is confirmed, the pack cannot be bought a second time.
            Assert.Contains("cannot click", Play(Yes, "click " + pack + "Buy"));
        }

        [Fact]
        public void ExchangeShopSellsSeveralWithinThePointsAndTheLimit()
        {
            // The reply leaves 50 points and records item 1 as bought three times.
            Write("shop/purchase.json", "{\"user_event_shop_record\":{\"1\":{\"setting_id\":1,\"purchase_count\":3}},\"user_event_shop_currency\":{\"9802\":{\"amount\":50}}}");
            string ch = "UI Root/Camera/Controllers/Chapter2(Clone)/", x = ch + "ClockTowerStage(Clone)/Exchange/", buy = ch + "ClockTowerStage(Clone)/MultiPurchase(Clone)/";
            ToLobby();
            Play("click " + Main + "Adventure", "wait 3", "click " + ch + "ClockTower", "wait 3", "click " + ch + "ClockTower(Clone)/List/Grid/1.Gear Bazaar/Board", "wait 3",
                 "click " + ch + "ClockTowerStage(Clone)/Tabs/Exchange", "wait 2", "click " + x + "Grid/Cell 1", "wait 1", "click " + buy + "More");
            // Item 1 costs more than the points on hand, so its price shows in red and OK does not
            // accept the click.
            Assert.Contains(buy + "Price: [FF2B00]260[-]", Screen());
            Assert.Contains("cannot click", Play("click " + buy + "OK", "click " + buy + "Cancel", "wait 1", "click " + x + "Grid/Cell 0", "wait 1", "click " + buy + "More"));
            // The screen is taken after one More, showing 2 of 2 at a total of 200. A second More
            // is refused because the limit is reached.
            string two = Play("screen", "click " + buy + "More");
            Assert.Contains(buy + "Amount: 2/2", two);
            Assert.Contains(buy + "Price: [FFFFFFFF]200[-]", two);
            Assert.Contains("cannot click", two);
            string bought = Play("click " + buy + "OK", "wait 2", "screen");
            Assert.Contains("api/shop/purchase amount=2&setting_id=1", Requests());
            Assert.Contains(x + "Points: 50", bought);
            // Points and the sold-out mark come from the rewritten purchase reply, not from local
            // arithmetic.
            Assert.Contains(x + "Grid/Cell 0/SoldOut: sold_out", bought);
            // Clicking a sold-out item shows a popup instead of the purchase dialog.
            Assert.Contains("PopupAlert(Clone)/Text: [eb3b1e]None left[-]", Play("wait 3", "click " + x + "Grid/Cell 0", "wait 1", "screen"));
        }

        [Fact]
        public void GuildAndPvPButtonsOpenTheGuildShopAndTheHonourExchange()
        {
            ToLobby();
            Assert.Contains(Shop + "GuildShop(Clone)/Items/View/Grid/Cell 0/Name: AP Potion",
                Play("click UI Root/Camera/NavBar/BottomBar/Shop", "wait 2", "click " + Shop + "Guild", "wait 3", "screen"));
            Assert.Contains(Shop + "Arena(Clone)/Exchange/Honour: 800", Play("click UI Root/Camera/NavBar/BackButton", "wait 2", "click " + Shop + "PvP", "wait 3", "screen"));
        }
    }
}
