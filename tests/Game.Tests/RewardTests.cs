/*
 * End-to-end tests of the reward screens, driven through the running program. Play sends scripted
 * clicks and waits and returns the screen as "path: value" lines, and Requests lists the API calls
 * made so far. Answer edits the canned server replies in the data folder so that later requests
 * see a changed state. Such an edit only takes effect for requests made after it, which is why
 * several tests go back and reopen a screen before claiming.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    public class RewardTests : HostWorld
    {
        /// <summary>
        /// Object paths on the lobby screen, built from one common root so each test only names the
        /// widget it clicks or reads.
        /// </summary>
        const string Main = "UI Root/Camera/Controllers/Main/", Quests = Main + "Quests(Clone)/", Levels = Main + "LevelRewards(Clone)/List/View/Grid/";
        const string SignIn = Main + "SignIn(Clone)/Board/", Chapter = "UI Root/Camera/Controllers/Chapter1(Clone)/", Crowns = Chapter + "CrownProgress(Clone)/";

        void Answer(string path, string from, string to)
        {
            // Plain text replacement: if the from text is not in the file, the file is written
            // back unchanged and the test goes on with the old reply.
            string file = Path.Combine(Data, path);
            File.WriteAllText(file, File.ReadAllText(file).Replace(from, to));
        }

        string OpenQuests() { ToLobby(); return Play("click " + Main + "Quests", "wait 2", "screen"); }

        [Fact]
        public void RewardSettingsLoadAtStartAndDescribeTheQuestsAndAReachedAchievementIsClaimed()
        {
            OpenQuests();
            Assert.Contains("api/system/get_reward_settings reward_ver=1.0", Requests());
            // Reward settings are fetched while reaching the lobby, so the achievement text and
            // target (3 of 5) are already known when the tab opens.
            string screen = Play("click " + Quests + "Tabs/Achievement", "wait 2", "screen");
            const string Cell = Quests + "List/View/Grid/Cell 0/";
            Assert.Contains(Cell + "Text: Own 5 pets", screen);
            Assert.Contains(Cell + "Progress/Label: 3/5", screen);
            Assert.Contains("NavBar/TitleBar/Title: Achievements", screen);
            // The reply now reports the achievement as reached. The page is closed and reopened
            // afterwards so the new reply is fetched.
            Answer("reward/get_user_reward_achievement.json", "\"count\":3,\"status\":0", "\"count\":5,\"status\":1");
            Answer("reward/get_reward.json", "\"group_id\":1,\"reward_id\":1,\"count\":3", "\"group_id\":2,\"reward_id\":2,\"count\":5");
            screen = Play("click UI Root/Camera/NavBar/BackButton", "wait 2", "click " + Main + "Quests", "wait 2", "click " + Quests + "Tabs/Achievement", "wait 2",
                "click " + Cell + "Claim", "wait 2", "screen");
            // The claim asks for reward id 2, matching the reward entry rewritten into
            // get_reward.json above.
            Assert.Contains("api/reward/get_reward id=2", Requests());
            Assert.Contains(Cell + "Claimed: claimed", screen);
        }

        [Fact]
        public void ClaimingACompletedDailyQuest()
        {
            string cell = Quests + "DailyArea/List/View/Grid/Cell 0/";
            Assert.Contains(cell + "Text: Win 3 battles", OpenQuests());
            string screen = Play("click " + cell + "Claim", "wait 2", "screen");
            Assert.Contains("api/reward/get_reward id=1", Requests());
            Assert.Contains(cell + "Claimed: claimed", screen);
            // After the only finished daily quest is claimed, both the tab's red dot and the lobby
            // button's red dot go away.
            Assert.DoesNotContain("Tabs/Daily/RedDot", screen);
            Assert.DoesNotContain("Quests/RedDot", Play("click UI Root/Camera/NavBar/BackButton", "wait 2", "screen"));
        }

        [Fact]
        public void ActivityChestOpensOnceItsScoreIsReached()
        {
            OpenQuests();
            Play("click " + Quests + "Activity/Boxes/Box2", "wait 2");
            // Box 2's score is not reached yet, so its Claim button does not accept the click.
            Assert.StartsWith("cannot click", Play("click " + Quests + "ActivityReward(Clone)/Board/Claim"));
            Play("click " + Quests + "ActivityReward(Clone)/Board/Close", "wait 1", "click " + Quests + "Activity/Boxes/Box1", "wait 2");
            // Written before the claim so the refreshed activity data shows stage 1 as claimed.
            // The box icon then turns off and its particle effect is removed.
            Answer("reward/get_user_daily_activity.json", "\"claimed_stage\":0", "\"claimed_stage\":1");
            string screen = Play("click " + Quests + "ActivityReward(Clone)/Board/Claim", "wait 2", "screen");
            Assert.Contains("api/reward/claim_user_daily_activity id=1", Requests());
            Assert.Contains(Quests + "ActivityReward(Clone)/Board/Claim/Label: Claimed", screen);
            Assert.Contains(Quests + "Activity/Boxes/Box1: Icon_Box_Off", screen);
            Assert.DoesNotContain("Box1/Particle", screen);
        }

        [Fact]
        public void ClaimingALevelReward()
        {
            ToLobby();
            string screen = Play("click " + Main + "LevelReward", "wait 2", "screen");
            Assert.Contains(Levels + "Cell 0/Text: 玩家達到RANK 10", screen);
            // Before claiming, Cell 0 is the claimable rank reward and Cell 1 shows progress 12 of
            // 20.
            Assert.Contains(Levels + "Cell 1/Progress/Label: 12/20", screen);
            screen = Play("click " + Levels + "Cell 0/Claim", "wait 2", "screen");
            Assert.Contains("api/reward/claim_growth_reward id=1", Requests());
            // After the claim, the claimed reward moves below the unclaimed one, so its text and
            // claimed mark show in Cell 1.
            Assert.Contains(Levels + "Cell 1/Text: 玩家達到RANK 10", screen);
            Assert.Contains(Levels + "Cell 1/Claimed: claimed", screen);
            Assert.DoesNotContain("LevelReward/RedDot", Play("click UI Root/Camera/NavBar/BackButton", "wait 2", "screen"));
        }

        [Fact]
        public void LevelRewardsClaimedBeforeComeMarkedFromTheirBits()
        {
            // Setting the first bit of reward_data_1 marks the first level reward as already
            // claimed at login. No red dot shows, and that reward is listed second.
            Answer("init.json", "\"reward_data_1\":\"0\"", "\"reward_data_1\":\"1\"");
            ToLobby();
            string screen = Play("click " + Main + "LevelReward", "wait 2", "screen");
            Assert.DoesNotContain(Main + "LevelReward/RedDot", screen);
            Assert.Contains(Levels + "Cell 1/Claimed: claimed", screen);
            Assert.DoesNotContain(Levels + "Cell 0/Claimed", screen);
        }

        string OpenChapter1()
        {
            ToLobby();
            // Chapter 1 is reached through the Chapter 2 screen's world map.
            return Play("click " + Main + "Adventure", "wait 3", "click UI Root/Camera/Controllers/Chapter2(Clone)/WorldMap", "wait 3",
                        "click UI Root/Camera/Controllers/WorldMap(Clone)/World/1", "wait 3", "screen");
        }

        [Fact]
        public void ClaimingAChapterCrownReward()
        {
            // Box 1 glows while its crown reward can be claimed.
            Assert.Contains(Crowns + "Box1/Glow: glow", OpenChapter1());
            Play("click " + Crowns + "Box1", "wait 2", "click " + Chapter + "CrownReward(Clone)/Board/Claim", "wait 2");
            Assert.Contains("api/stage/claim_chapter_reward setting_id=1", Requests());
            Assert.Contains(Crowns + "Box1: Icon_Box_Off", Screen());
        }

        [Fact]
        public void ChapterCrownRewardsClaimedBeforeComeMarkedFromTheirBits()
        {
            // Replaces every 0 in the reply with 1, which marks the crown rewards as already
            // claimed.
            Answer("stage/get_user_chapter_reward.json", "0", "1");
            Assert.Contains(Crowns + "Box1: Icon_Box_Off", OpenChapter1());
            Assert.Contains(Chapter + "CrownReward(Clone)/Board/Claim/Label: Claimed", Play("click " + Crowns + "Box1", "wait 2", "screen"));
            Assert.StartsWith("cannot click", Play("click " + Chapter + "CrownReward(Clone)/Board/Claim"));
        }

        [Fact]
        public void SigningInOnceADay()
        {
            // The placeholder in init.json becomes a fixed day, so the sign-in state the test
            // expects does not depend on the clock.
            Answer("init.json", "{{today}}", "2020-01-01");
            ToLobby();
            // The sign-in board opens on its own at the lobby, with day 3 waiting to be collected.
            Assert.Matches(@"Day: 3\n[^\n]*Day\(Clone\)/ToGet: to_get", Play("wait 2", "screen"));
            Assert.Matches(@"Day: 3\n[^\n]*Day\(Clone\)/Owned: owned", Play("click " + SignIn + "Get", "wait 2", "screen"));
            Assert.Contains("api/sign_in/get_sign_in_reward group_id=1", Requests());
            Play("wait 1");
            // After the reward is collected, the newest mail request is the check for new mails.
            Assert.Equal("api/mail/get_new_mails", Requests().Last(r => r.StartsWith("api/mail")));
            Play("click " + SignIn + "Close", "wait 2", "click " + Main + "SignIn", "wait 2");
            Assert.DoesNotContain("ToGet", Play("click " + SignIn + "Get", "wait 2", "screen"));
            // Reopening the board shows nothing to collect, and clicking Get again sends no second
            // sign-in request.
            Assert.Single(Requests(), r => r.StartsWith("api/sign_in"));
        }
    }
}
