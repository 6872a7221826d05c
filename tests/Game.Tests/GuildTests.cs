/*
 * Checks the guild features by playing UI commands against JSON reply files under Data. It covers
 * the home page, bulletin edits, applicants, member order and management, quitting and founding,
 * the altar, buildings, the shop, chat polling, the raid and its rankings, and joining from
 * outside a guild. Answer replaces a reply file and Change edits one by text replacement; both
 * must run before the screen that loads that data. Requests() and Received() then show what went
 * out over HTTP and the socket, and the last test calls RaidAbility.Attack.GetAddon directly.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    public class GuildTests : HostWorld
    {
        /// <summary>
        /// Confirm is a whole command rather than a path, so it is passed to Play as one of its
        /// lines.
        /// </summary>
        const string Home = "UI Root/Camera/Controllers/Guild(Clone)/", Lobby = Home + "GuildLobby(Clone)/", Detail = Lobby + "FDDetailPanel(Clone)/Board/",
            Altar = Home + "GuildAltar(Clone)/", Build = Home + "GuildBuildings(Clone)/", Shop = Home + "GuildShop(Clone)/", Raid = Home + "GuildRaid(Clone)/",
            Editor = "UI Root/Camera/Controllers/TextEditor(Clone)/", Confirm = "click UI Root/UIAlert/UIGrid/Btn_Confirm";

        /// <summary>
        /// Always ends with a screen step, so the returned text is the dump taken after the given
        /// lines; with no lines it is the guild home as opened.
        /// </summary>
        string Guild(params string[] lines)
        {
            ToLobby();
            Play("click UI Root/Camera/NavBar/BottomBar/Guild", "wait 3");
            return Play(lines.Concat(new[] { "screen" }).ToArray());
        }

        /// <summary>
        /// Replaces the whole reply file for a request path, such as guild/quit_guild for the
        /// api/guild/quit_guild call.
        /// </summary>
        void Answer(string path, string json) { File.WriteAllText(Path.Combine(Data, path + ".json"), json); }

        /// <summary>
        /// Plain text replacement on the current file: every occurrence of from is changed, and a
        /// from that does not occur leaves the reply as it was.
        /// </summary>
        void Change(string path, string from, string to) { Answer(path, File.ReadAllText(Path.Combine(Data, path + ".json")).Replace(from, to)); }

        [Fact]
        public void HomeShowsTheGuildAndTheHallLevelProgress()
        {
            string screen = Guild();
            Assert.Contains(Home + "Name: Starlight", screen);
            Assert.Contains(Home + "Members: 3/30", screen);
            Assert.Contains(Home + "Bulletin: Raid at nine.", screen);
            Assert.Contains(Home + "Exp: 1500/3000", screen);
            Assert.Contains(Home + "Altar/RedDot: red_dot", screen);
        }

        [Fact]
        public void BulletinAndDescriptionEditsAreSentEvenEmpty()
        {
            // The second type step gives the editor an empty text; the description request still
            // goes out with an empty value, and no alert is raised.
            string screen = Guild("click " + Home + "Leader/EditBulletin", "wait 1", "type " + Editor + "Text Boss at ten.", "click " + Editor + "OK", "wait 2",
                "click " + Home + "Leader/EditDesc", "wait 1", "type " + Editor + "Text ", "click " + Editor + "OK", "wait 2");
            Assert.Contains(Home + "Bulletin: Boss at ten.", screen);
            Assert.Contains("api/guild/update_guild_bulletin guild_bulletin=Boss at ten.", Requests());
            Assert.Contains("api/guild/update_guild_description guild_description=", Requests());
            Assert.DoesNotContain("UIAlert", screen);
        }

        [Fact]
        public void ApplicantIsRejectedOrAcceptedIntoTheMembers()
        {
            // GuildAction(Clone)#2 on an applicant's panel rejects them (user 10005 in Cell 1) and
            // closes the panel; the plain GuildAction(Clone) later accepts Cell 0, user 10004.
            string screen = Guild("click " + Home + "Lobby", "wait 3", "click " + Lobby + "Tabs/Applicants", "wait 3", "click " + Lobby + "Applicants/View/Grid/Cell 1", "wait 2",
                "click " + Detail + "Menu/GuildAction(Clone)#2", "wait 3");
            Assert.Contains("api/guild/guild_reject guild_id=g1&request_user_id=10005", Requests());
            Assert.DoesNotContain("FDDetailPanel", screen);
            screen = Play("click " + Lobby + "Applicants/View/Grid/Cell 0", "wait 2",
                "click " + Detail + "Menu/GuildAction(Clone)", "wait 2", "click " + Lobby + "Tabs/Members", "wait 2", "screen");
            Assert.Contains("api/guild/guild_accept guild_id=g1&request_user_id=10004", Requests());
            // Accepting raises the member count from 3 to 4 and places the new member third.
            Assert.Contains(Lobby + "Members/Count: 4/30", screen);
            Assert.Contains(Lobby + "Members/View/Grid/Cell 2/Name: Cleo", screen);
        }

        [Fact]
        public void MembersSortLeaderCoLeadersThenLastLoginOrByThePickedKeyAndTheLeaderPromotesAndRemoves()
        {
            // Adds a pvp_info ranking after the member's display name in the guild detail, with
            // Tester 9, Aria 5 and Bram 2; every occurrence of the name gets one.
            foreach (var (name, rank) in new[] { ("Tester", 9), ("Aria", 5), ("Bram", 2) })
                Change("guild/get_guild_detail", "\"display_name\":\"" + name + "\"", "\"display_name\":\"" + name + "\",\"pvp_info\":{\"ranking\":" + rank + "}");
            string screen = Guild("click " + Home + "Lobby", "wait 3");
            Assert.Equal(new[] { "Tester", "Aria", "Bram" }, new[] { 0, 1, 2 }.Select(i => Between(screen, Lobby + "Members/View/Grid/Cell " + i + "/Name: ")));
            const string Sort = Lobby + "MemberSort(Clone)/Board/";
            screen = Play("click UI Root/Camera/NavBar/TitleBar/sortBtn", "wait 1", "click " + Sort + "Controller/PvP", "click " + Sort + "OK", "wait 1", "screen");
            // Sorting by PvP puts the smallest ranking number first: Bram 2, Aria 5, Tester 9.
            Assert.Equal(new[] { "Bram", "Aria", "Tester" }, new[] { 0, 1, 2 }.Select(i => Between(screen, Lobby + "Members/View/Grid/Cell " + i + "/Name: ")));
            screen = Play("click UI Root/Camera/NavBar/TitleBar/sortBtn", "wait 1", "click " + Sort + "Controller/Rank", "click " + Sort + "OK", "wait 1", "screen");
            Assert.Equal(new[] { "Aria", "Tester", "Bram" }, new[] { 0, 1, 2 }.Select(i => Between(screen, Lobby + "Members/View/Grid/Cell " + i + "/Name: ")));
            // Cell indices follow the order on screen at that moment. #2 sets the member in Cell 2
            // (user 10003) to position 2, and #4 with a confirmation kicks user 10002.
            screen = Play("click " + Lobby + "Members/View/Grid/Cell 2", "wait 2", "click " + Detail + "Menu/GuildAction(Clone)#2", "wait 2",
                "click " + Lobby + "Members/View/Grid/Cell 1", "wait 2", "click " + Detail + "Menu/GuildAction(Clone)#4", "wait 1", Confirm, "wait 2", "screen");
            Assert.Contains("api/guild/change_position position_id=2&user_id=10003", Requests());
            Assert.Contains("api/guild/kick_member guild_id=g1&request_user_id=10002", Requests());
            // After the promotion and the kick, Cell 1 shows a Co-leader and only two members
            // remain.
            Assert.Contains(Lobby + "Members/View/Grid/Cell 1/Position/Value: Co-leader", screen);
            Assert.Contains(Lobby + "Members/Count: 2/30", screen);
            Assert.DoesNotContain("Cell 2/Name", screen);
        }

        /// <summary>
        /// Reads the value after the first occurrence of start, up to the end of that line of the
        /// dump.
        /// </summary>
        static string Between(string screen, string start)
        {
            int at = screen.IndexOf(start) + start.Length;
            return screen.Substring(at, screen.IndexOf('\n', at) - at);
        }

        [Fact]
        public void LeaderQuitsOnlyWhenAloneAndIsThenOutOfTheGuild()
        {
            // With 3 members, the leader's quit is refused with an alert and no quit_guild
            // request.
            Assert.Contains("UI Root/UIAlert/Message: The leader can't quit", Guild("click " + Home + "Lobby", "wait 3", "click UI Root/Camera/NavBar/TitleBar/leftBtn", "wait 1"));
            Assert.DoesNotContain(Requests(), r => r.StartsWith("api/guild/quit_guild"));
            // With one member left, the quit is confirmed and sent after a restart that reads the
            // edited detail.
            Change("guild/get_guild_detail", "\"member_amount\":3", "\"member_amount\":1");
            Start();
            Guild("click " + Home + "Lobby", "wait 3", "click UI Root/Camera/NavBar/TitleBar/leftBtn", "wait 1", Confirm, "wait 1");
            Assert.Contains("api/guild/quit_guild", Requests());
            // Error 13004 on the message count poll is taken as removal: within the 12 waited, the
            // game alerts and shows the guild creation list.
            Answer("guild/get_guild_message_count", "{\"error_code\":13004}");
            string screen = Play("wait 12", "screen");
            Assert.Contains("UI Root/UIAlert/Message: You have been removed from the guild.", screen);
            Assert.Contains("CreateGuild(Clone)/Guilds/Guild(Clone)/Name: Moonfall", screen);
        }

        [Fact]
        public void MemberQuitsAfterConfirmingAndCanFoundAGuild()
        {
            // Position 5 instead of 1 makes the player a member rather than the leader, so
            // quitting needs only a confirmation.
            Change("init", "\"position_id\":1", "\"position_id\":5");
            // Builds the successful quit reply from init.json's me record without its guild_info,
            // read after the edit above.
            var me = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(Data, "init.json")))["me"].AsObject();
            me.Remove("guild_info");
            // The first quit gets error 13001, which must emit no remove_guild event; the Confirm
            // at the start of the next Play closes its alert.
            Answer("guild/quit_guild", "{\"error_code\":13001}");
            Guild("click " + Home + "Lobby", "wait 3", "click UI Root/Camera/NavBar/TitleBar/leftBtn", "wait 1", Confirm, "wait 2");
            Assert.DoesNotContain(this.Received(), r => r.StartsWith("remove_guild"));
            Answer("guild/quit_guild", "{\"me\":" + me.ToJsonString() + "}");
            string screen = Play(Confirm, "wait 1", "click UI Root/Camera/NavBar/TitleBar/leftBtn", "wait 1", Confirm, "wait 2", "screen");
            Assert.Contains("api/guild/quit_guild", Requests());
            Assert.Contains(this.Received(), r => r.StartsWith("remove_guild {\"member_id\":\"10001\""));
            Assert.Contains("UI Root/Camera/PopupAlert(Clone)/Text: [ff0000]You left the guild.[-]", screen);
            const string Page = "UI Root/Camera/Controllers/CreateGuild(Clone)/";
            // Searching the name, creating the guild and picking icon 2 sends find_guild and then
            // create_guild. The new home shows Starlight because the unchanged guild detail reply
            // still names it.
            screen = Play("type " + Page + "Name Moon", "click " + Page + "Search", "wait 2", "click " + Page + "Create", "wait 2", "click " + Page + "GuildIcons(Clone)/Icons/2", "wait 3", "screen");
            Assert.Contains("api/guild/find_guild guild_name=Moon", Requests());
            Assert.Contains("api/guild/create_guild guild_name=Moon&icon_id=2", Requests());
            Assert.Contains(Home + "Name: Starlight", screen);
        }

        [Fact]
        public void AltarDonationAddsPointsAndReachedRewardIsClaimedOnce()
        {
            // With gems cut from 300 to 20, opening the altar must still raise no alert.
            Change("init", "\"gems\":300", "\"gems\":20");
            Assert.DoesNotContain("UIAlert", Guild("click " + Home + "Altar", "wait 3"));
            // The basic donation, oblation 1, brings the points to 50 and masks the basic option;
            // Box1 is then claimed with get_reward_box id 1.
            string screen = Play("click " + Altar + "Altar/Basic/Donate", "wait 1", Confirm, "wait 3",
                "click " + Altar + "Progress/Boxes/Box1", "wait 1", "click " + Altar + "DonateReward(Clone)/Board/Claim", "wait 2", "screen");
            Assert.Contains("api/guild/oblation oblation_id=1", Requests());
            Assert.Contains(Altar + "Progress/Points: 50", screen);
            Assert.Contains(Altar + "Altar/Basic/Mask: mask", screen);
            Assert.Contains("api/guild/get_reward_box id=1", Requests());
            Assert.Contains(Altar + "DonateReward(Clone)/Board/Claim/Label: Claimed", screen);
            // Once claimed, the button reads Claimed and cannot be clicked again.
            Assert.Contains("cannot click", Play("click " + Altar + "DonateReward(Clone)/Board/Claim"));
        }

        [Fact]
        public void DonationRankingOrdersByPointsAndLeavesOutNone()
        {
            string screen = Guild("click " + Home + "Altar", "wait 3", "click " + Altar + "Tabs/Ranking", "wait 2");
            Assert.Contains(Altar + "Ranking/Me/Rank: 2", screen);
            Assert.Contains(Altar + "Ranking/Me/Count: /2", screen);
            Assert.True(screen.IndexOf("Row(Clone)/Name: Aria") < screen.IndexOf("Row(Clone)/Name: Tester"));
            // Bram has no row in the ranking at all.
            Assert.DoesNotContain("Row(Clone)/Name: Bram", screen);
        }

        [Fact]
        public void BuildingTakesMaterialsUpToTheNextLevelThenTicketsRaiseIt()
        {
            // More is clicked three times, yet only two of item 201 are sent: the amount stops
            // where experience reaches the 3000 the next level needs.
            const string Up = Build + "BuildingUpgrade(Clone)/", More = "click " + Up + "Materials/Grid/Material(Clone)/More", Lv = Build + "BuildingLevelUp(Clone)/";
            string screen = Guild("click " + Home + "Building", "wait 3", "click " + Build + "List/Grid/Building(Clone)", "wait 2", More, More, More, "wait 1");
            Assert.Contains(Up + "Building/Exp: [AEFF00FF]3000[-] / 3000", screen);
            Assert.Contains(Up + "Materials/Grid/Material(Clone)/Owned: [B6FF00FF]2[-]/5", screen);
            // The first Confirm sends the materials; the second, with experience full, opens the
            // level-up panel asking for 2 tickets.
            screen = Play("click " + Up + "Confirm", "wait 3", "click " + Up + "Confirm", "wait 2", "screen");
            Assert.Contains("api/guild/update_guild_building_meta data={\"building_id\":\"1\",\"items\":[{\"item_id\":\"201\",\"value\":2}]}", Requests());
            Assert.Contains(Lv + "Needed: Tickets needed: 2", screen);
            // Two tickets for level 2 are donated, then level_up_building raises the building to
            // Lv. 3.
            screen = Play("click " + Lv + "Board/Material(Clone)/More", "click " + Lv + "Board/Material(Clone)/More", "click " + Lv + "Confirm", "wait 3", "screen");
            Assert.Contains("api/guild/donate_building_ticket amount=2&building_id=1&level=2", Requests());
            Assert.Contains("api/guild/level_up_building building_id=1", Requests());
            Assert.Contains(Up + "Building/Level: Lv. 3", screen);
        }

        [Fact]
        public void ShopSellsWithinTheLimitAtTheFloatingCostAndResets()
        {
            string screen = Guild("click " + Home + "Shop", "wait 3", "click " + Shop + "Items/View/Grid/Cell 1", "wait 2", "click " + Shop + "MultiPurchase(Clone)/More");
            Assert.Contains(Shop + "Items/View/Grid/Cell 1/Cost: 150", screen);
            // One More click makes 2 units of gift 2, and at a listed cost of 150 these come to
            // 350 rather than 300, so the price rises with the amount.
            Assert.Contains(Shop + "MultiPurchase(Clone)/Price: [FFFFFFFF]350[-]", screen);
            Assert.Contains(Shop + "MultiPurchase(Clone)/Description: Used to level up and evolve pets.", screen);
            screen = Play("click " + Shop + "MultiPurchase(Clone)/OK", "wait 3", "screen");
            Assert.Contains("api/guild/purchase_gift amount=2&gift_id=2", Requests());
            Assert.Contains(Shop + "Points: 150", screen);
            Assert.Contains("UI Root/Camera/NavBar/TopBar/Coins: 15,000", screen);
            screen = Play("click " + Shop + "Items/View/Grid/Cell 0", "wait 2", "click " + Shop + "MultiPurchase(Clone)/OK", "wait 3", "screen");
            Assert.Contains("api/guild/purchase_gift amount=1&gift_id=1", Requests());
            // Buying one of gift 1 leaves 2 of its 3.
            Assert.Contains(Shop + "Items/View/Grid/Cell 0/Left: [4E3D33]2/3[-]", screen);
            screen = Play("click " + Shop + "Reset", "wait 1", Confirm, "wait 3", "screen");
            Assert.Contains("api/guild/guild_store_reset", Requests());
            Assert.Contains(Shop + "Items/View/Grid/Cell 0/Name: Dragon Scale", screen);
        }

        [Fact]
        public void ChatShowsTheHistorySendsOverHttpAndPollsForNewMessages()
        {
            const string Chat = Home + "GuildChat(Clone)/";
            string screen = Guild("click UI Root/Camera/NavBar/Chat", "wait 3");
            Assert.Contains(Chat + "List/Table/Notice(Clone)/Text: Welcome Bram!", screen);
            Assert.Contains(Chat + "List/Table/Bubble(Clone)/Message: Raid tonight?", screen);
            // Typing alone sends the message, with log_id 2.
            screen = Play("type " + Chat + "Messager/Input/Text Yes, at nine.", "wait 2", "screen");
            Assert.Contains("api/guild/create_guild_message log_id=2&message=Yes, at nine.", Requests());
            Assert.Contains(Chat + "List/Table/Bubble(Clone)/Message: Yes, at nine.", screen);
            // With a count of 1 reported, the poll fetches new messages from log id 3, one past
            // the id sent with the typed message, and marks the chat button with a red dot.
            Answer("guild/get_guild_message_count", "{\"count\":1}");
            Answer("guild/get_guild_message", "{\"join_date\":1700000000,\"message\":[{\"log_id\":4,\"action_id\":9,\"log_date\":1764554400,\"sender_name\":\"Aria\",\"message\":\"Bring potions.\"}]}");
            screen = Play("wait 16", "screen");
            Assert.Contains(Chat + "List/Table/Bubble(Clone)/Message: Bring potions.", screen);
            Assert.Contains("UI Root/Camera/NavBar/Chat/Alert: red_dot", screen);
            Assert.Contains("api/guild/get_guild_message log_id=3", Requests());
        }

        [Fact]
        public void ChatPollsForNewMessagesEvenWhenTheHistoryRequestFails()
        {
            const string Chat = Home + "GuildChat(Clone)/";
            // History failing with error 99 raises an alert, which Confirm closes; polling must
            // still start.
            Answer("guild/get_guild_message", "{\"error_code\":99}");
            Guild("click UI Root/Camera/NavBar/Chat", "wait 3", Confirm);
            Answer("guild/get_guild_message_count", "{\"count\":1}");
            Answer("guild/get_guild_message", "{\"join_date\":1700000000,\"message\":[{\"log_id\":4,\"action_id\":9,\"log_date\":1764554400,\"sender_name\":\"Aria\",\"message\":\"Bring potions.\"}]}");
            Assert.Contains(Chat + "List/Table/Bubble(Clone)/Message: Bring potions.", Play("wait 16", "screen"));
        }

        [Fact]
        public void RaidShowsClearedCurrentAndBossFloorsAndTheMissions()
        {
            string screen = Guild("click " + Home + "Boss", "wait 3");
            string floors = Raid + "Stage/Tower/Floors/Floor(Clone)/";
            // Floor 2 is current, the tower floors carry cleared and boss marks, 3 fights are
            // shown, and the first of the first two crowns is lit.
            Assert.Contains(Raid + "Stage/Floor: Floor 2", screen);
            Assert.Contains(floors + "Cleared: clear", screen);
            Assert.Contains(floors + "Boss: boss_mark", screen);
            Assert.Contains(Raid + "Stage/Rewards/Grid/RewardIcon_0/Amount: 50", screen);
            Assert.Contains(Raid + "Stage/Fights: 3", screen);
            Assert.Contains(Raid + "Stage/Crowns/1: Crown_On", screen);
            Assert.Contains(Raid + "Stage/Crowns/2: Crown_Off", screen);
            Assert.Contains(Raid + "Stage/Missions/Labels/1: Fight the boss once", Play("click " + Raid + "Stage/MissionsBtn", "wait 1", "screen"));
        }

        [Fact]
        public void RaidFightsTheBossFloorWhenItIsTheLastStanding()
        {
            // Zero hp leaves only the boss floor standing, so Fight opens the team editor.
            Change("guild/guild_boss_detail", "\"current_hp\":3000", "\"current_hp\":0");
            // The Confirm after opening the raid closes an alert shown on entering it.
            Assert.Contains(Home + "TeamEditor(Clone)", Guild("click " + Home + "Boss", "wait 3", Confirm, "click " + Raid + "Stage/Fight", "wait 3"));
        }

        [Fact]
        public void RaidSkillIsDrawnAtADoublingCostThenUsedForTheGuild()
        {
            const string Skill = Raid + "RaidSkill(Clone)/";
            string screen = Guild("click " + Home + "Boss", "wait 3", Confirm, "click " + Raid + "Stage/Skill/Draw", "wait 2", "click " + Skill + "Draw", "wait 2");
            Assert.Contains("api/guild/draw_guild_boss_buff", Requests());
            Assert.Contains(Skill + "Name: Fire Rage", screen);
            // The cost shown after one draw is 20.
            Assert.Contains(Skill + "Draw/Cost: 20", screen);
            screen = Play("click " + Skill + "Use", "wait 3", "screen");
            // Using the skill adds a buff icon with one stack and a running timer, and names the
            // skill on the stage.
            Assert.Contains(Raid + "Stage/Buffs/Grid/skilIcon_1/Stack: 1", screen);
            Assert.Contains(Raid + "Stage/Buffs/Grid/skilIcon_1/Time: 00:", screen);
            Assert.Contains(Raid + "Stage/Skill/Name: Fire Rage", screen);
        }

        [Fact]
        public void RankingsOrderMembersAndGuildsByContribution()
        {
            string screen = Guild("click " + Home + "Boss", "wait 3", Confirm, "click " + Raid + "Tabs/Damage", "wait 2");
            Assert.Contains(Raid + "Ranking/Me/Rank: 2", screen);
            // The damage ranking lists the 900 score before the 400 one, and the player is second.
            Assert.True(screen.IndexOf("Member(Clone)/Score: 900") < screen.IndexOf("Member(Clone)/Score: 400"));
            screen = Play("click " + Raid + "Tabs/Guilds", "wait 2", "screen");
            string last = Raid + "LastRaid/Grid/Guild(Clone)/Name: ";
            // The last raid's guilds run Starlight, then Moonfall, then Emberhold, and the
            // player's guild ranks first.
            Assert.True(screen.IndexOf(last + "Starlight") < screen.IndexOf(last + "Moonfall") && screen.IndexOf(last + "Moonfall") < screen.IndexOf(last + "Emberhold"));
            Assert.Contains(Raid + "LastRaid/Mine/Rank: 1", screen);
        }

        [Fact]
        public void PlayerInNoGuildAsksToJoinOnce()
        {
            // Renaming the guild_info key leaves the player without a guild, so the guild button
            // opens the guild list.
            Change("init", "\"guild_info\"", "\"left_guild\"");
            // #2 picks the second Guild(Clone) entry, guild g3.
            const string Page = "UI Root/Camera/Controllers/CreateGuild(Clone)/Guilds/Guild(Clone)#2/";
            string screen = Guild("click " + Page + "Join", "wait 2");
            Assert.Contains("api/guild/guild_request guild_id=g3", Requests());
            Assert.Contains("UI Root/Camera/PopupAlert(Clone)/Text: [ff0000]Request sent[-]", screen);
            // A second Join on the same guild cannot be clicked.
            Assert.Contains("cannot click", Play("click " + Page + "Join"));
        }

        [Fact]
        public void RaidBoostsAddOnlyToPetsOfTheirPropertyOrClan()
        {
            // GetAddon gives base × (multiple − 1) where the limits match. That is 100 × (3 − 1) =
            // 200 for property 1, 100 × (2 − 1) = 100 for clan 4, and 100 × 0.5 = 50 with no
            // limit.
            var fire = new RaidAbility.Attack { multiple = 3, limitProperty = 1 };
            var clan = new RaidAbility.Attack { multiple = 2, limitClan = 4 };
            // The values show the clan as the second argument and the property as the third. A
            // mismatch on a set limit gives 0, and for these values an unset limit matches
            // anything.
            Assert.Equal(200f, fire.GetAddon(100f, 4, 1));
            Assert.Equal(0f, fire.GetAddon(100f, 4, 2));
            Assert.Equal(100f, clan.GetAddon(100f, 4, 2));
            Assert.Equal(0f, clan.GetAddon(100f, 3, 2));
            Assert.Equal(50f, new RaidAbility.Attack { multiple = 1.5f }.GetAddon(100f, 3, 2));
        }
    }
}
