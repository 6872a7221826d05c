using System.IO;
using Xunit;

namespace Game.Tests
{
    public class GuideTests : HostWorld
    {
        const string Map = "UI Root/Camera/Map/";

        // The player who has not played logs in with an account; finished is the guide battles his device has seen him win.
        void NewPlayer(int finished = 0)
        {
            if (finished > 0)
            {
                Directory.CreateDirectory(Path.Combine(Device, "persistent"));
                File.WriteAllText(Path.Combine(Device, "persistent", "userdata.json"), "{\"TutorialStoryStage\":\"" + finished + "\"}");
            }
            Play("wait 2", "click UI Root/UIAlert/UIGrid/Btn_Confirm", "wait 3", "click UI Root/Camera/Login/Buttons/Account",
                 "type UI Root/Camera/Login/LoginAccount/Username newbie", "type UI Root/Camera/Login/LoginAccount/Password secret",
                 "click UI Root/Camera/Login/LoginAccount/OK", "wait 5");
        }

        [Fact]
        public void GuildOpensWithAGuideAndAnUnlockPopup()
        {
            string init = Path.Combine(Data, "init.json");
            File.WriteAllText(init, File.ReadAllText(init).Replace("\"1012\":{", "\"1013\":{\"completed\":true},\"1012\":{")
                .Replace("\\\"UnlockGuild\\\": \\\"True\\\", ", "").Replace("\\\"GuildIntro\\\": \\\"True\\\", ", ""));
            ToLobby();
            string lobby = Screen();
            Assert.Contains("Main/Coop/LvUp(Clone): spine play", lobby);
            Assert.Contains("UI Root/GuideDialog/UILabel: Guilds are open", lobby);
            Assert.Contains("UI Root/SystemUnlockedPopup/UILabel: New: Guild", Play("click UI Root/GuideDialog", "screen"));
            Assert.DoesNotContain(Requests(), r => r.StartsWith("api/user/update_user_meta"));
            string after = Play("click UI Root/SystemUnlockedPopup", "wait 1", "screen");
            Assert.Contains(Requests(), r => r.StartsWith("api/user/update_user_meta key=tutorial_step") && r.Contains("\"UnlockGuild\":\"True\""));
            Assert.Contains("TutorialLayer/Finger: finger", after);
            Assert.DoesNotContain("SystemUnlockedPopup", after);
        }

        [Fact]
        public void SkippedIntroLeadsToTheFirstGuideBattle()
        {
            NewPlayer();
            Assert.Contains("BlackMask/BattleName: 序章1 不安的線索", Play("wait 1", "screen"));
        }

        [Fact]
        public void GuideMapTellsTheStoryThenOnlyTheNextBattleOpens()
        {
            NewPlayer(1);
            Assert.Contains("api/story/54", Requests());
            Assert.Contains(Map + "Story/Message/Text: The thousand-year army was seen near the village.", Screen());
            Assert.Contains(Map + "Story/Name: Newcomer", Play("click " + Map + "Story", "screen"));
            string map = Play("click " + Map + "Story", "wait 1", "screen");
            Assert.DoesNotContain(Map + "Story/", map);
            Assert.Contains(Map + "Stages/991/Finger: finger", map);
            Assert.DoesNotContain("BattleName", Play("click " + Map + "Stages/992", "wait 1", "screen"));
            Assert.Contains("BlackMask/BattleName: 序章2 千年軍的突襲", Play("click " + Map + "Stages/991", "wait 1", "screen"));
        }
    }
}
