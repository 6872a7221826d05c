/*
 * Tests the explore feature end to end through HostWorld's scripted clicks. It covers the quest
 * list and its refresh, the team panel's auto fill and success chance, giving up, boosting and
 * claiming, the battle panel opened from cell 3, and the explore guide. Explorer rewrites
 * init.json before ToLobby so each test starts from the edited player data. Assertions read the
 * screen dump returned by Play or Screen and the request log from Requests.
 */
using System.IO;
using Xunit;

namespace Game.Tests
{
    public class ExploreTests : HostWorld
    {
        /// <summary>
        /// Screen paths of the quest list and the team panel, plus click commands for auto fill,
        /// alert confirm and stepping the guide dialog.
        /// </summary>
        const string Page = "UI Root/Camera/Controllers/Main/Explore(Clone)/", Team = "UI Root/Camera/Controllers/Main/ExploreTeam(Clone)/Container/",
            Auto = "click UI Root/Camera/NavBar/TitleBar/rightBtn", Confirm = "click UI Root/UIAlert/UIGrid/Btn_Confirm", Guide = "click UI Root/GuideDialog";

        // Tester at level 20 with only Annie in his teams, so Balin and Volva are free to explore; with guide, he has not seen the explore guide.
        void Explorer(bool guide = false)
        {
            // Raises lv from 12 to 20 and cuts the first team down to s1; String.Replace leaves
            // the text unchanged when the exact spacing of init.json does not match, so a format
            // change would silently skip the edit.
            string init = Path.Combine(Data, "init.json"), text = File.ReadAllText(init).Replace("\"lv\":12", "\"lv\":20").Replace("[[\"s1\",\"s2\",\"s3\"]", "[[\"s1\"]");
            // The ExploreIntro flag is stored inside a JSON string value, so the pattern matches
            // backslash-escaped quotes together with the trailing comma and space.
            File.WriteAllText(init, guide ? text.Replace("\\\"ExploreIntro\\\": \\\"True\\\", ", "") : text);
            ToLobby();
        }

        [Fact]
        public void QuestsAreListedAndSwappedForNewOnes()
        {
            Explorer();
            // The first three cells carry three different type icons, the first shows a duration
            // of 1 hour 30 minutes, and the count reads 3/1.
            string list = Play("click UI Root/Camera/Controllers/Main/Explore", "wait 2", "screen");
            Assert.Contains(Page + "View/Grid/Cell 0/Type: Icon_Acpeting", list);
            Assert.Contains(Page + "View/Grid/Cell 0/Default/Duration: 1 hour 30 minutes", list);
            Assert.Contains(Page + "View/Grid/Cell 1/Type: Icon_Exploring", list);
            Assert.Contains(Page + "View/Grid/Cell 2/Type: Icon_Reward", list);
            Assert.Contains(Page + "Count: 3/1", list);
            // Switch changes the cells to show their rewards, here a diamond icon in cell 0.
            Assert.Contains("Cell 0/Rewards/Grid/RewardIcon_1/Icon: UI_PVP_Diamond", Play("click " + Page + "Bottom/Switch", "screen"));
            Assert.Contains("UIAlert/Message: Confirm Refresh?", Play("click " + Page + "Bottom/Refresh", "wait 1", "screen"));
            // Confirming the refresh calls reset_quests, and the new list starts with Old ruins
            // and has no third cell.
            string swapped = Play(Confirm, "wait 1", "screen");
            Assert.Contains("api/explore/reset_quests", Requests());
            Assert.Contains(Page + "View/Grid/Cell 0/Title: Old ruins", swapped);
            Assert.DoesNotContain("Cell 2/", swapped);
        }

        [Fact]
        public void AutoTeamSendsTheBestSuitedFreePet()
        {
            Explorer();
            Play("click UI Root/Camera/Controllers/Main/Explore", "wait 2", "click " + Page + "View/Grid/Cell 0", "wait 2");
            // Before any pet is placed, the Explore button refuses the click.
            Assert.Contains("cannot click", Play("click " + Team + "Explore"));
            string team = Play(Auto, "wait 1", "screen");
            // Auto fill puts a level 8 pet in slot 0 and leaves slot 1 empty, giving a 40% success
            // chance.
            Assert.Contains(Team + "Team/Info/Icons/0/Level: 8", team);
            Assert.Contains(Team + "Team/Info/Icons/1/Empty: empty_slot", team);
            Assert.Contains(Team + "Success: Success chance: [FACC2E]40%[-]", team);
            Play("click " + Team + "Explore", "wait 1");
            // The start request names pet s2 for quest q1 and sends an empty god list.
            Assert.Contains("api/explore/start pet_god_serial_ids=&pet_serial_ids[0]=s2&quest_id=q1", Requests());
            Assert.Contains(Team + "GiveUp/Label: Give up", Screen());
        }

        [Fact]
        public void RarityQuestTakesTheNearestRarityFirstAndScoresByDistance()
        {
            string settings = Path.Combine(Data, "system", "get_reward_settings.json");
            // Edits the reward settings to two pet slots, and to criteria type 3 with requirement
            // 1 in place of type 1 with requirement 2.
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("\"petSize\":1,", "\"petSize\":2,").Replace("\"criteriaType\":1,\"requirement\":2", "\"criteriaType\":3,\"requirement\":1"));
            Explorer();
            string team = Play("click UI Root/Camera/Controllers/Main/Explore", "wait 2", "click " + Page + "View/Grid/Cell 0", "wait 2", Auto, "wait 1", "screen");
            // With two slots, auto fill places a level 5 pet first and a level 8 pet second, and
            // the chance drops to 25%.
            Assert.Contains(Team + "Team/Info/Icons/0/Level: 5", team);
            Assert.Contains(Team + "Team/Info/Icons/1/Level: 8", team);
            Assert.Contains(Team + "Success: Success chance: [FACC2E]25%[-]", team);
        }

        [Fact]
        public void ExplorationIsGivenUpOrFinishedAndItsRewardClaimed()
        {
            Explorer();
            // Starts q1 with the auto team, so that the give-up and boost steps below act on a
            // running exploration.
            Play("click UI Root/Camera/Controllers/Main/Explore", "wait 2", "click " + Page + "View/Grid/Cell 0", "wait 2", Auto, "click " + Team + "Explore", "wait 1");
            // Giving up sends cancel for q1 and puts both the list cell icon and the Explore
            // button back in their starting state.
            string cancelled = Play("click " + Team + "GiveUp", "wait 1", "screen");
            Assert.Contains("api/explore/cancel quest_id=q1", Requests());
            Assert.Contains("ExploreQuestCell(Clone)/Type: Icon_Acpeting", cancelled);
            Assert.Contains(Team + "Explore/Label: Explore", cancelled);
            // Starts q1 again, then boosts it and confirms the alert, which sends speed_up before
            // the result is asked for.
            Play(Auto, "click " + Team + "Explore", "wait 1", "click " + Team + "Boost", "wait 1", Confirm, "wait 1");
            Assert.Contains("api/explore/speed_up quest_id=q1", Requests());
            // Opening Result leads to a result call for q1 and a claim call for q3, and the reward
            // board shows success with an amount of 500.
            string reward = Play("click " + Team + "Result", "wait 2", "screen");
            Assert.Contains("api/explore/result quest_id=q1", Requests());
            Assert.Contains("api/explore/claim quest_id=q3", Requests());
            Assert.Contains("ExploreReward(Clone)/Board/Success: success", reward);
            Assert.Contains("ExploreReward(Clone)/Board/Rewards/Grid/RewardIcon_0/Amount: 500", reward);
        }

        /// <summary>
        /// Board of the battle panel that cell 3 opens in place of the team panel.
        /// </summary>
        const string Great = "UI Root/Camera/Controllers/ExploreBattle(Clone)/Board/";

        [Fact]
        public void GreatSuccessRewardIsClaimedWithoutTheBattle()
        {
            Explorer();
            // Cell 3 opens that battle panel, with a level 12 pet shown in slot 0.
            Assert.Contains(Great + "Team/Info/Icons/0/Level: 12", Play("click UI Root/Camera/Controllers/Main/Explore", "wait 2", "click " + Page + "View/Grid/Cell 3", "wait 1", "screen"));
            // Giving up on this panel claims q7 directly and shows its reward of 800.
            string reward = Play("click " + Great + "GiveUp", "wait 1", "screen");
            Assert.Contains("api/explore/claim quest_id=q7", Requests());
            Assert.Contains("ExploreReward(Clone)/Board/Rewards/Grid/RewardIcon_0/Amount: 800", reward);
        }

        [Fact]
        public void GreatSuccessBattleStartsTheQuestsBattle()
        {
            Explorer();
            // Battle fetches battle 101, and a start request under the api/battle/910 path is then
            // expected.
            Play("click UI Root/Camera/Controllers/Main/Explore", "wait 2", "click " + Page + "View/Grid/Cell 3", "wait 1", "click " + Great + "Battle", "wait 1");
            Assert.Contains("api/battle/get_battle battle_id=101", Requests());
            Assert.Contains(Requests(), r => r.StartsWith("api/battle/910/start"));
        }

        [Fact]
        public void ExploreGuideWalksThroughTheFirstQuest()
        {
            Explorer(true);
            // The guide dialog shows as soon as the lobby loads, and its first step puts a finger
            // on the tutorial layer.
            Assert.Contains("UI Root/GuideDialog/UILabel: Explore is open", Screen());
            Assert.Contains("TutorialLayer/Finger: finger", Play(Guide, "screen"));
            Assert.Contains("GuideDialog/UILabel: Each quest suits certain pets.", Play("click UI Root/Camera/Controllers/Main/Explore", "wait 2", "screen"));
            // Walks the remaining guide steps across the list, the switch, the team panel and auto
            // fill, and the user meta must still be unsent afterwards.
            Play(Guide, "click " + Page + "Bottom/Switch", Guide, "click " + Page + "View/Grid/Cell 0", "wait 2", Guide, Guide, Auto, "wait 1", Guide, Guide);
            Assert.DoesNotContain(Requests(), r => r.StartsWith("api/user/update_user_meta"));
            Play(Guide, "wait 1");
            // The final guide step saves tutorial_step with ExploreIntro set to True and closes
            // every guide dialog.
            Assert.Contains(Requests(), r => r.StartsWith("api/user/update_user_meta key=tutorial_step&value=") && r.Contains("\"ExploreIntro\":\"True\""));
            Assert.DoesNotContain("GuideDialog/", Screen());
        }
    }
}
