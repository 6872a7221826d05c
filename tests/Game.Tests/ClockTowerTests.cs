using System.IO;
using Xunit;

namespace Game.Tests
{
    public class ClockTowerTests : HostWorld
    {
        const string Tower = "UI Root/Camera/Controllers/Main/ClockTower(Clone)/", Nest = Tower + "View/Grid/0.Dragon's nest/";

        [Fact]
        public void BannerOpensTheClockTowerOnItsEventAndDailyStages()
        {
            ToLobby();
            Assert.Contains("api/stage/get_stage_promotion", Requests());
            Assert.Contains("UI Root/Camera/Controllers/Main/Banner/Status: Ends in [FF3C3C]", Screen());
            string events = Play("click UI Root/Camera/Controllers/Main/Banner", "wait 2", "screen");
            Assert.Contains("api/chapter/998/stage", Requests());
            Assert.Contains(Nest + "Board/Unlocks: Unlocks left: [AEFF00]2/3[-]", events);
            Assert.Contains(Nest + "Lock/Cost: x 1", events);
            Assert.Contains(Tower + "View/Grid/1.Harvest festival/Board/Time: Ends: [AEFF00]", events);
            Assert.Contains(Tower + "Keys/Key1/Owned: 0", events);
            Assert.Contains("cannot click", Play("click " + Nest + "Lock", "wait 1", "click UI Root/UIAlert/UIGrid/Btn_Confirm"));
            string daily = Play("click UI Root/UIAlert/UIGrid/Btn_Cancel", "click " + Tower + "Tabs/Daily", "wait 2", "screen");
            Assert.Contains("api/chapter/997/stage", Requests());
            Assert.Contains(Tower + "View/Grid/0.Coin cave/Board/Name: Coin cave", daily);
            Assert.DoesNotContain("Dragon's nest", daily);
        }

        [Fact]
        public void EventStageIsUnlockedWithAKey()
        {
            string init = Path.Combine(Data, "init.json");
            File.WriteAllText(init, File.ReadAllText(init).Replace("\"item_list\":{", "\"item_list\":{\"9021004\":2,"));
            ToLobby();
            Assert.Contains("UIAlert/Message: Unlock this stage?\\nEnergy key 2 -> 1", Play("click UI Root/Camera/Controllers/Main/Banner", "wait 2", "click " + Nest + "Lock", "wait 1", "screen"));
            string unlocked = Play("click UI Root/UIAlert/UIGrid/Btn_Confirm", "wait 1", "screen");
            Assert.Contains("api/stage/unlock_stage stage_id=9801", Requests());
            Assert.Contains(Nest + "Board/Unlocks: Unlocks left: [AEFF00]1/3[-]", unlocked);
            Assert.DoesNotContain(Nest + "Lock:", unlocked);
        }

        [Fact]
        public void EventButtonShowsOnceTheGuideBattlesAreDone()
        {
            ToLobby();
            Assert.DoesNotContain("Main/Event/Label", Screen());
            File.WriteAllText(Path.Combine(Device, "persistent", "userdata.json"), "{\"TutorialStoryStage\":\"6\"}");
            Start();
            ToLobby();
            Assert.Contains(Tower + "Tabs/Event: Tap_2_Left_On", Play("click UI Root/Camera/Controllers/Main/Event", "wait 2", "screen"));
            Assert.Contains("api/chapter/998/stage", Requests());
        }
    }
}
