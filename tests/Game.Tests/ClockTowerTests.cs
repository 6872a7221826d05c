/*
 * Checks the clock tower page reached from the lobby. The promotion banner shows a coloured
 * countdown and opens the page on its event stages. The Daily tab swaps in other stages, and the
 * Event button appears only after saved tutorial progress is set. Requests() is read after each
 * step to see which chapter's stages were fetched.
 */
using System.IO;
using Xunit;

namespace Game.Tests
{
    public class ClockTowerTests : HostWorld
    {
        const string Tower = "UI Root/Camera/Controllers/Main/ClockTower(Clone)/";

        [Fact]
        public void BannerOpensTheClockTowerOnItsEventAndDailyStages()
        {
            ToLobby();
            Assert.Contains("api/stage/get_stage_promotion", Requests());
            Assert.Contains("UI Root/Camera/Controllers/Main/Banner/Status: Ends in [FF3C3C]", Screen());
            string events = Play("click UI Root/Camera/Controllers/Main/Banner", "wait 2", "screen");
            Assert.Contains("api/chapter/998/stage", Requests());
            Assert.Contains(Tower + "List/Grid/0.Clockwork Vault/Remain: Unlocks left: [AEFF00]3/3[-]", events);
            Assert.Contains(Tower + "List/Grid/1.Gear Bazaar/StageTimeLeftLabel: Ends: [AEFF00]", events);
            Assert.Contains(Tower + "Keys/Key1/Count: 1", events);
            string daily = Play("click " + Tower + "Tabs/Daily", "wait 2", "screen");
            Assert.Contains("api/chapter/997/stage", Requests());
            Assert.Contains(Tower + "List/Grid/0.Coin cave/Name: Coin cave", daily);
            Assert.DoesNotContain("Clockwork Vault", daily);
        }

        [Fact]
        public void EventButtonShowsOnceTheGuideBattlesAreDone()
        {
            ToLobby();
            Assert.DoesNotContain("Main/Event/Label", Screen());
            // Writing the saved user data before Start() makes the next run begin at that tutorial
            // stage, and this is what makes the Event button show.
            File.WriteAllText(Path.Combine(Device, "persistent", "userdata.json"), "{\"TutorialStoryStage\":\"6\"}");
            Start();
            ToLobby();
            Assert.Contains(Tower + "Tabs/Event/Label: Events", Play("click UI Root/Camera/Controllers/Main/Event", "wait 2", "screen"));
            Assert.Contains("api/chapter/998/stage", Requests());
        }
    }
}
