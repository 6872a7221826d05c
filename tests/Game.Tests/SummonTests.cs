/*
 * Drives the summon page through scripted steps and checks its screens and gachapon draw requests.
 * Me rewrites the player object in the data folder's init.json and is called before ToSummon,
 * which goes to the lobby, opens the Summon tab and returns that screen. The tests cover a free
 * single draw, a ten draw revealed card by card before Redraw appears, the gem shortage path,
 * choosing another machine, and the free-draw countdown.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    public class SummonTests : HostWorld
    {
        /// <summary>
        /// Page is the summon page path, Multi the ten-draw result under it, and Yes the alert
        /// confirm tap.
        /// </summary>
        const string Page = "UI Root/Camera/Controllers/Summon/", Multi = Page + "MultiSummonResult(Clone)/", Yes = "click UI Root/UIAlert/UIGrid/Btn_Confirm";

        void Me(Action<JsonNode> change)
        {
            string file = Path.Combine(Data, "init.json");
            JsonNode init = JsonNode.Parse(File.ReadAllText(file));
            change(init["me"]);
            // The whole file is written back with only the me object changed.
            File.WriteAllText(file, init.ToJsonString());
        }

        string ToSummon()
        {
            ToLobby();
            return Play("click UI Root/Camera/NavBar/BottomBar/Summon", "wait 2", "screen");
        }

        [Fact]
        public void FreeSingleDrawShowsThePet()
        {
            ToSummon();
            string screen = Play("click " + Page + "Single", "wait 2", "screen");
            Assert.Contains("api/gachapon/draw id=2&type=once", Requests());
            Assert.Contains("UI Root/Camera/SummonResult(Clone)/Grid/Result(Clone)/Name: Balin", screen);
            Assert.DoesNotContain("SummonResult(Clone)", Play("click UI Root/Camera/SummonResult(Clone)/OK", "wait 1", "screen"));
        }

        [Fact]
        public void TenDrawRevealsTheResultsThenRedraws()
        {
            // The draw response is replaced with a cost and three rewards before the page opens,
            // so the cards and details shown come from this payload.
            File.WriteAllText(Path.Combine(Data, "gachapon", "draw.json"), "{\"cost\":[{\"asset_type\":2,\"value\":250}],\"rewards\":[{\"asset_type\":4,\"asset_id\":\"1045\",\"value\":1},{\"asset_type\":7,\"asset_id\":\"8001\",\"value\":1},{\"asset_type\":3,\"asset_id\":\"1028\",\"value\":5}]}");
            ToSummon();
            string covered = Play("click " + Page + "Multi", "wait 1", Yes, "wait 3", "screen");
            Assert.Contains(Multi + "Row1/Result(Clone)/Name: Annie(碎片)", covered);
            Assert.Contains(Multi + "Row1/Result(Clone)/Cover: Summon_Card_N", covered);
            Assert.DoesNotContain(Multi + "Redraw", covered);
            // Tapping the covered results opens the pet detail; its full view leads to the god
            // detail, and the god's full view ends the reveal.
            Assert.Contains(Page + "PetDetail(Clone)/nameLabel: Balin", Play("click " + Page + "MultiSummonResult(Clone)", "wait 5", "click " + Page + "PetDetail(Clone)/FullView", "wait 2", "screen"));
            Assert.Contains(Page + "GodDetail(Clone)/Bottom/lb_name: Sun God", Play("click " + Page + "PetDetail(Clone)/FullView", "wait 5", "screen"));
            string revealed = Play("click " + Page + "GodDetail(Clone)/FullView", "wait 5", "screen");
            Assert.DoesNotContain("Cover", revealed);
            Assert.Contains(Multi + "Redraw/Label: Draw again", revealed);
            Play("click " + Multi + "Redraw", "wait 1", Yes, "wait 4");
            // Redraw sends a second ten draw with the same id, and the cards are covered again.
            Assert.Equal(2, Requests().Count(r => r == "api/gachapon/draw id=2&type=ten"));
            Assert.Contains(Multi + "Row1/Result(Clone)/Cover", Screen());
        }

        [Fact]
        public void TooFewGemsOffersTheGemShopAndDrawsNothing()
        {
            // With gems set to 100, the ten draw is refused before any gachapon request, and
            // confirming the alert opens the gem shop.
            Me(me => me["gems"] = 100);
            ToSummon();
            Assert.Contains("UI Root/UIAlert/Title: Not enough gems", Play("click " + Page + "Multi", "wait 1", "screen"));
            string shop = Play(Yes, "wait 2", "screen");
            Assert.DoesNotContain(Requests(), r => r.StartsWith("api/gachapon"));
            Assert.Contains("GemShopPopup(Clone)/Board/Gems/Grid/Cell 0/priceLabel: ¥0.99", shop);
        }

        [Fact]
        public void ChosenMachineSetsTheCostsAndTheDraw()
        {
            Assert.Contains(Page + "Single/Free: free", ToSummon());
            string screen = Play("click " + Page + "Catalog/Grid/Machine(Clone)", "wait 1", "screen");
            Assert.Contains(Page + "Single/Cost: x1000", screen);
            Assert.Contains(Page + "Single/Icon: UI_PVP_Coin", screen);
            // The chosen machine charges 1000 coins for a single draw and offers no ten draw;
            // drawing asks for a confirm and then uses id 3.
            Assert.DoesNotContain(Page + "Multi/", screen);
            Play("click " + Page + "Single", "wait 1", Yes, "wait 2");
            Assert.Contains("api/gachapon/draw id=3&type=once", Requests());
        }

        [Fact]
        public void FreeDrawCountsDownAndTheTabPromptsWhenItIsBack()
        {
            // The last free draw is stored as one day (86400 seconds) less 60 seconds ago, so the
            // countdown reads 00:00 or 00:01 minutes, and after 61 seconds the tab shows free.
            Me(me => me["free_draw_time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 86400 + 60);
            string screen = ToSummon();
            Assert.Matches(Regex.Escape(Page) + "FreeDraw: Free draw in 00:0[01]:", screen);
            Assert.Contains(Page + "Single/Cost: x50", screen);
            Assert.DoesNotContain("BottomBar/Summon/FreeDraw", screen);
            Assert.Contains("UI Root/Camera/NavBar/BottomBar/Summon/FreeDraw: free", Play("wait 61", "screen"));
        }
    }
}
