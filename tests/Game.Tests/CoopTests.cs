/*
 * Plays the co-op lobby, its rooms and shared battles against a socket server that lives in the
 * running program's load context, where extra clients act as other players. Tests click through UI
 * paths and read the screen dump. They push events from other clients with Emit, then check what
 * those clients were sent with Inbox and what the server got from the player with Received. Battle
 * tests seed the board through SeedBoard once the battle scene exists, then make moves with Link.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

namespace Game.Tests
{
    public class CoopTests : HostWorld
    {
        /// <summary>
        /// Rooms is the grid whose children are "Cell 0", "Cell 1" and so on, and Room is the page
        /// of the room the player is in.
        /// </summary>
        const string Lobby = "UI Root/Camera/Controllers/Main/Coop(Clone)/", Rooms = Lobby + "List/View/Grid/", Room = "UI Root/Camera/Controllers/Main/CoopRoom(Clone)/";
        const string Drake = "{\"battle_id\":\"3001\",\"battle_name\":\"Fire Drake\",\"battle_number\":\"1\",\"chapter_id\":\"1\",\"battle_type\":\"coop\",\"meta\":{\"ap_require\":10,\"difficulty\":2}}";

        string OpenLobby() { ToLobby(); return Play("click UI Root/Camera/Controllers/Main/Coop", "wait 3", "screen"); }

        /// <summary>
        /// Enters a four-digit room code by pressing each digit button D1 to D4 as many times as
        /// that digit's value, so "1234" means 1, 2, 3 and 4 taps. The digits are not reset first,
        /// so values left from an earlier search carry over. A 0 taps nothing.
        /// </summary>
        string Code(string digits)
        {
            List<string> taps = new List<string> { "click UI Root/Camera/NavBar/TitleBar/searchBtn", "wait 1" };
            // digits[d] - '0' turns the character into its tap count. digits needs at least four
            // characters; a non-digit below '0' gives a negative count, and Enumerable.Repeat
            // throws ArgumentOutOfRangeException.
            for (int d = 0; d < 4; d++) taps.AddRange(Enumerable.Repeat("click " + Lobby + "Search/Password/D" + (d + 1), digits[d] - '0'));
            taps.AddRange(new[] { "click " + Lobby + "Search/OK", "wait 1", "screen" });
            return Play(taps.ToArray());
        }

        // Creates a room for the first coop battle with the create popup's button, and returns the room page.
        string Create(params string[] taps)
        {
            // Cell 0 on the Create tab opens the create popup for that battle. Each tap is made
            // relative to CreateRoom(Clone)/, so Create("Board/All") clicks
            // ...CreateRoom(Clone)/Board/All. The screen is read in a second Play, after a 3 s
            // wait, so the room page has time to load.
            Play(new[] { "click " + Lobby + "Tabs/Create", "wait 3", "click " + Rooms + "Cell 0/Join", "wait 1" }.Concat(taps.Select(t => "click " + Lobby + "CreateRoom(Clone)/" + t)).ToArray());
            return Play("wait 3", "screen");
        }

        [Fact]
        public void OpenRoomsNearMyRankAreListedAndFilteredByKind()
        {
            string rooms = OpenLobby();
            Assert.Contains(Rooms + "Cell 0/Info/Owner: Host：Mira", rooms);
            Assert.Contains(Rooms + "Cell 0/Info/Message: Need a healer", rooms);
            Assert.Contains(Rooms + "Cell 1/Name: Moon Festival", rooms);
            Assert.DoesNotContain("Frost Giant", rooms);
            // Picking Event in the filter and confirming leaves only Fire Drake in cell 0, with no
            // cell 1.
            rooms = Play("click UI Root/Camera/NavBar/TitleBar/sortBtn", "wait 1", "click " + Lobby + "RoomFilter(Clone)/Board/Controller/Event",
                         "click " + Lobby + "RoomFilter(Clone)/Board/OK", "wait 1", "screen");
            Assert.Contains(Rooms + "Cell 0/Name: Fire Drake", rooms);
            Assert.DoesNotContain(Rooms + "Cell 1/", rooms);
        }

        [Fact]
        public void APrivateRoomIsFoundAndJoinedByItsCodeAndAWrongCodeFindsNone()
        {
            OpenLobby();
            string found = Code("1234");
            Assert.Contains(Rooms + "Cell 0/Info/Owner: Host：Tess", found);
            Assert.DoesNotContain(Rooms + "Cell 1/", found);
            Play("click UI Root/Camera/NavBar/TitleBar/searchBtn", "wait 1");
            Assert.DoesNotContain(Rooms + "Cell 0/", Code("0001"));
            Play("click UI Root/Camera/NavBar/TitleBar/searchBtn", "wait 1");
            Assert.Contains(Rooms + "Cell 0/Info/Owner: Host：Tess", Code("0009")); // taps turn the digits on from 1235 to 1234
            string room = Play("click " + Rooms + "Cell 0/Join", "wait 3", "screen");
            Assert.Contains(Room + "Members/M0/Name: Tess", room);
            Assert.Contains(Room + "Members/M1/Name: Tester", room);
        }

        [Fact]
        public void RoomsAreCreatedOpenPrivateOrForNearRanksAndLeft()
        {
            OpenLobby();
            string room = Create("Board/All");
            Assert.Contains(Room + "Members/M0/Name: Tester", room);
            Assert.Contains(Room + "Start/Label: Start", room);
            Assert.DoesNotContain(Room + "Ready/", room);
            Play("click " + Room + "Leave", "wait 1", "click UI Root/UIAlert/UIGrid/Btn_Confirm", "wait 2");
            Assert.DoesNotContain("CoopRoom(Clone)", Screen());
            Play("click UI Root/Camera/Controllers/Main/Coop", "wait 3");
            // The private code is read from the popup's password field as four digits, so the
            // second create message can be checked for it as room_id.
            string code = System.Text.RegularExpressions.Regex.Match(Play("click " + Lobby + "Tabs/Create", "wait 3", "click " + Rooms + "Cell 0/Join", "wait 1",
                "click " + Lobby + "CreateRoom(Clone)/Board/Private", "wait 1", "screen"), "Password/Input: (\\d{4})").Groups[1].Value;
            Play("click " + Lobby + "CreateRoom(Clone)/Password/OK", "wait 3", "click " + Room + "Leave", "wait 1", "click UI Root/UIAlert/UIGrid/Btn_Confirm", "wait 2",
                 "click UI Root/Camera/Controllers/Main/Coop", "wait 3");
            Create("Board/Rank");
            // The three create messages come in the order the rooms were made here. The open room
            // has an empty id and is not hidden. The private room carries its code. The near-rank
            // room has an empty id but is hidden.
            List<string> made = this.Received().Where(r => r.StartsWith("create_lobby_room {\"battle\"")).ToList();
            Assert.Equal(3, made.Count);
            Assert.Contains("\"room_id\":\"\",\"hidden\":false", made[0]);
            Assert.Contains("\"room_id\":\"" + code + "\",\"hidden\":false", made[1]);
            Assert.Contains("\"room_id\":\"\",\"hidden\":true", made[2]);
            // Only the first two rooms were left; the rank room is still held at the end.
            Assert.Equal(2, this.Received().Count(r => r.StartsWith("leave_lobby_room")));
        }

        [Fact]
        public void AMemberJoinsWhenAPAllowsGetsReadyInvitesAndChangesPets()
        {
            // Lowering the player's AP in init.json from 40 to 3 before the lobby opens makes
            // joining raise an alert first. The test expects Cancel to keep the player out and
            // Confirm to enter Mira's room.
            File.WriteAllText(Path.Combine(Data, "init.json"), File.ReadAllText(Path.Combine(Data, "init.json")).Replace("\"ap\":40", "\"ap\":3"));
            OpenLobby();
            Assert.DoesNotContain("CoopRoom(Clone)", Play("click " + Rooms + "Cell 0/Join", "wait 2", "click UI Root/UIAlert/UIGrid/Btn_Cancel", "wait 3", "screen"));
            string room = Play("click " + Rooms + "Cell 0/Join", "wait 2", "click UI Root/UIAlert/UIGrid/Btn_Confirm", "wait 3", "screen");
            Assert.Contains(Room + "Members/M0/Name: Mira", room);
            Assert.Contains(Room + "Members/M1/Name: Tester", room);
            Assert.Contains(Room + "Message: Need a healer", room);
            Assert.DoesNotContain(Room + "Members/M1/Ready", room);
            // Drains what Mira was sent on the join, so the next Inbox holds only what Ready and
            // Invite caused.
            SocketPlayers.Inbox(this.Member("10002"));
            Assert.Contains(Room + "Members/M1/Ready: ready", Play("click " + Room + "Ready", "click " + Room + "Invite", "wait 1", "screen"));
            List<string> seen = SocketPlayers.Inbox(this.Member("10002"));
            // The status Mira gets lists Tester as user 10001 at level 12 with is_ready true. The
            // invite carries the battle as a JSON string inside JSON, hence the escaped quotes.
            Assert.Contains(seen, m => m.StartsWith("room_status_response") && m.Contains("\"10001\":{\"name\":\"Tester\",\"lv\":\"12\",\"is_ready\":true"));
            Assert.Contains(seen, m => m.StartsWith("invite_friend_response") && m.Contains("\\\"name\\\":\\\"Fire Drake\\\""));
            Play("click " + Room + "Pets", "wait 2", "click UI Root/Camera/Controllers/Main/PetList(Clone)/List/View/Grid/Cell 0", "wait 2");
            // Choosing the first pet sends edit_pet with the team's serial ids and god id. The
            // room page is still shown afterwards.
            Assert.Contains("edit_pet {\"my_team\":{\"pet_serial_ids\":[\"s1\",\"s3\"],\"pet_god_id\":\"8001\"}}", this.Received());
            Assert.Contains(Room + "Members/M0/Name: Mira", Screen());
        }

        [Fact]
        public void TheOwnerStartsOnlyWhenAllAreReadyAndReachesMembersWithMessageAndInvite()
        {
            OpenLobby();
            Create("Board/All");
            // Ann is a new client registered as user 10009 at level 12. Joining lobby 5 puts her
            // in the room Tester just created.
            object ann = this.Mate("10009", "Ann", 12);
            this.Emit(ann, "join_lobby_room", "{\"lobbyBattle_id\":\"5\",\"my_team\":{\"pet_serial_ids\":[\"a1\",\"a2\"]}}");
            Assert.Contains(Room + "Members/M1/Name: Ann", Play("wait 1", "screen"));
            // Start is refused while Ann is not ready. The alert must be confirmed before the next
            // clicks reach the room page.
            Assert.Contains("UI Root/UIAlert/Message: Not everyone is ready yet.", Play("click " + Room + "Start", "wait 1", "screen"));
            Play("click UI Root/UIAlert/UIGrid/Btn_Confirm", "type " + Room + "Message Bring a healer", "click " + Room + "Invite", "wait 1");
            List<string> seen = SocketPlayers.Inbox(ann);
            Assert.Contains(seen, m => m.StartsWith("room_message_response") && m.Contains("\"message\":\"Bring a healer\""));
            Assert.Contains(seen, m => m.StartsWith("invite_friend_response {\"success\":true,\"response\":{\"lobby_id\":\"5\""));
            this.Emit(ann, "user_ready", "{\"is_ready\":true}");
            Play("wait 1", "click " + Room + "Start", "wait 1");
            // Once Ann reports ready and a second has passed, Start sends battle_enter with an
            // empty body.
            Assert.Contains("battle_enter {}", this.Received());
        }

        [Fact]
        public void QuickJoinTakesAnOpenRoomOfTheBattleOrOpensOne()
        {
            const string Ch = "UI Root/Camera/Controllers/Chapter2(Clone)/", QuickRoom = Ch + "CoopRoom(Clone)/";
            // The path goes through Adventure, stage 1 of chapter 2, its second battle, then Quick
            // mode. The room page opens under the chapter controller rather than under Main.
            string[] quick = { "click UI Root/Camera/Controllers/Main/Adventure", "wait 3", "click " + Ch + "Stages/Stage1", "wait 3",
                "click " + Ch + "StageSelectionLayer(Clone)/Container/Battles/battle2/Battle", "wait 2", "click " + Ch + "StageSelectionLayer(Clone)/BattleMode/Modes/Quick", "wait 4", "screen" };
            ToLobby();
            string room = Play(quick);
            Assert.Contains(QuickRoom + "Members/M0/Name: Mira", room);
            Assert.Contains(QuickRoom + "Members/M1/Name: Tester", room);
            // The game is started again so the second quick join begins from the lobby. The test
            // expects that once Mira leaves, no open room of this battle remains, so quick join
            // makes one with Tester as owner for battle 3001.
            Start();
            ToLobby();
            this.Emit(this.Member("10002"), "leave_lobby_room", "{}");
            room = Play(quick);
            Assert.Contains(QuickRoom + "Members/M0/Name: Tester", room);
            Assert.Contains(QuickRoom + "Start/Label: Start", room);
            Assert.Contains(this.Received(), r => r.StartsWith("create_lobby_room {\"battle\":{\"battle_id\":\"3001\""));
        }

        const string B = "UI Root/Camera/GameSystem/";

        // Seeds the battle's board as the battle tests do, once the battle scene is up.
        void SeedBoard()
        {
            // The host object sits in a private field of HostWorld, so it is read by reflection.
            // Its assembly's load context is the one the running program lives in.
            object host = typeof(HostWorld).GetField("host", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this);
            AssemblyLoadContext context = AssemblyLoadContext.GetLoadContext(host.GetType().Assembly);
            // Both types are loaded through that context so CoreGameSystem is the same Type the
            // program's objects were made from. A type loaded in the default context would not
            // match in FindObjectOfType.
            System.Type core = context.LoadFromAssemblyName(new AssemblyName("Assembly-CSharp")).GetType("CoreGameSystem");
            MethodInfo find = context.LoadFromAssemblyName(new AssemblyName("Stubs")).GetType("UnityEngine.Object").GetMethod("FindObjectOfType", new[] { typeof(System.Type) });
            dynamic game = null;
            // Polls up to 100 times, 0.1 s of game time apart, until the battle scene's
            // CoreGameSystem exists. If it never appears, game stays null and the dynamic member
            // access below throws a RuntimeBinderException.
            for (int i = 0; i < 100 && game == null; i++) { Play("wait 0.1"); game = find.Invoke(null, new object[] { core }); }
            // RenewTable gets the same fixed argument every run, and the fixed move lists in the
            // battle tests rely on that board.
            game._arcR.RenewTable("seed");
        }

        /// <summary>
        /// Cells come as space-separated names such as "10 11 21". Each becomes B +
        /// "Board/Connects/10" and so on, and all are passed to one drag, so one call is one linked
        /// move whose screen is read after 3 s.
        /// </summary>
        string Link(string cells) { return Play("drag " + string.Join(" ", cells.Split(' ').Select(c => B + "Board/Connects/" + c)), "wait 3", "screen"); }

        [Fact]
        public void TheHostPlaysTheCoopBattleToTheEndForAPartnerWhoNeverCame()
        {
            string battle = HostWithAnn();
            // The start request carries battle log 701, which the end request later names as
            // battle_log_id.
            Assert.Contains(Requests(), r => r.StartsWith("api/coop/battle/701/start e="));
            Assert.Contains(B + "UI/CoopNotice/MyTurn: Your turn", battle);
            Assert.Contains(B + "CoopPets/Seat1/1050/property: Icon_Earth", battle);
            // Because Ann never entered the battle, the kick message names her (10009) as who and
            // Tester (10001) as take.
            Assert.Contains(this.Received(), r => r.Contains("\"key\":\"kick\"") && r.Contains("\"who\":\"10009\",\"take\":\"10001\""));
            // Three moves are made on the seeded board, and the 16 s wait lets the battle end and
            // the result page appear.
            foreach (string move in new[] { "10 11 21 31 32", "20 21 32 33 42", "34 43 44" }) Link(move);
            string result = Play("wait 16", "screen");
            Assert.Contains(B + "DrawAfter/CoreGameSystem.prefabWin(Clone): Victory", result);
            Assert.Contains(B + "DrawAfter/CoreGameSystem.prefabResultPage(Clone)/Coins: 150", result);
            Assert.Contains(Requests(), r => r.StartsWith("api/coop/battle/801/end battle_log_id=701"));
            // player_count 1 shows the battle ended with only the host in it.
            Assert.Contains("battle_end {\"player_count\":1}", this.Received());
            Assert.Contains("UI Root/Camera/Controllers/Main/Coop/Label: Co-op", Play("click " + B + "DrawAfter/CoreGameSystem.prefabResultPage(Clone)/Confirm", "wait 8", "screen"));
        }

        [Fact]
        public void AMemberTakesOverWhenTheHostLeavesTheBattle()
        {
            OpenLobby();
            // Joining cell 0 puts Tester in Mira's room as a member. Mira then enters and joins
            // the battle herself, so Tester is not the one leading it.
            Play("click " + Rooms + "Cell 0/Join", "wait 3");
            object mira = this.Member("10002");
            this.Emit(mira, "battle_enter", "{}");
            SeedBoard();
            this.Emit(mira, "join_battle", "{\"pet_id\":\"1045\",\"battle_log_id\":\"701\"}");
            Play("wait 1");
            // Disconnecting Mira's client is the host leaving. After 5 s Tester should have the
            // turn and send a randTable as user 10001.
            this.Server().Disconnect((dynamic)mira);
            string battle = Play("wait 5", "screen");
            Assert.Contains(B + "UI/CoopNotice/MyTurn: Your turn", battle);
            Assert.Contains(this.Received(), r => r.StartsWith("test_socket") && r.Contains("\"key\":\"randTable\"") && r.Contains("\"u\":\"10001\""));
            // One linked move leaves Moves at 2.
            Assert.Contains(B + "UI/Moves: 2", Link("10 11 21 31 32"));
        }

        [Fact]
        public void AMemberFollowsTheHostsMoveAndPlaysWhenTheTurnPasses()
        {
            OpenLobby();
            Play("click " + Rooms + "Cell 0/Join", "wait 3");
            object mira = this.Member("10002");
            this.Emit(mira, "battle_enter", "{}");
            SeedBoard();
            this.Emit(mira, "join_battle", "{\"pet_id\":\"1045\",\"battle_log_id\":\"701\"}");
            // Say emits a test_socket event as Mira, always with u 10002 plus the given fields,
            // and returns the screen after 3 s. The i field counts up by one from 1 across the
            // calls below.
            string Say(string more) { this.Emit(mira, "test_socket", "{\"u\":\"10002\"," + more + "}"); return Play("wait 3", "screen"); }
            Say("\"key\":\"randTable\",\"r\":\"c2VlZA==\",\"i\":\"1\"");
            // playturn with nxt 10002 gives Mira the turn, so Tester's screen shows the member's
            // turn count as 1.
            Assert.Contains(B + "UI/CoopNotice/MemberTurn/Turns: 1", Say("\"key\":\"playturn\",\"idx\":\"0\",\"nxt\":\"10002\",\"rou\":\"1\",\"i\":\"2\""));
            // Mira's destroyed cells are replayed on Tester's board, which brings Moves to 2.
            Assert.Contains(B + "UI/Moves: 2", Say("\"key\":\"destroy\",\"d\":[\"10\",\"11\",\"21\",\"31\",\"32\"],\"i\":\"3\""));
            Say("\"key\":\"hostDone\",\"i\":\"4\"");
            // hostDone is answered by Tester with clientDone as user 10001.
            Assert.Contains(this.Received(), r => r.Contains("\"key\":\"clientDone\"") && r.Contains("\"u\":\"10001\""));
            // playturn with nxt 10001 and round 2 hands the turn to Tester.
            Assert.Contains(B + "UI/CoopNotice/MyTurn: Your turn", Say("\"key\":\"playturn\",\"idx\":\"1\",\"nxt\":\"10001\",\"rou\":\"2\",\"i\":\"5\""));
            // Tester's own move takes Moves from 2 to 1. The same cells go out in a destroy
            // message as user 10001.
            Assert.Contains(B + "UI/Moves: 1", Link("20 21 32 33 42"));
            Assert.Contains(this.Received(), r => r.Contains("\"key\":\"destroy\"") && r.Contains("\"u\":\"10001\"") && r.Contains("\"d\":[\"20\",\"21\",\"32\",\"33\",\"42\"]"));
        }

        // Starts the battle of a room Tester holds with Ann, who never comes into the battle (she is dropped after 20 s).
        string HostWithAnn()
        {
            OpenLobby();
            Create("Board/All");
            object ann = this.Mate("10009", "Ann", 12);
            // Ann's team lists two pets. Pet 1050 is the one the battle test later expects in seat
            // 1 with an earth icon.
            this.Emit(ann, "join_lobby_room", "{\"lobbyBattle_id\":\"5\",\"my_team\":{\"pet_serial_ids\":[\"a1\",\"a2\"],\"pets\":[{\"pet_serial_id\":\"a1\",\"pet_id\":\"1050\",\"level\":9,\"star_id\":1},{\"pet_serial_id\":\"a2\",\"pet_id\":\"1045\",\"level\":9,\"star_id\":1}]}}");
            this.Emit(ann, "user_ready", "{\"is_ready\":true}");
            Play("wait 1", "click " + Room + "Start");
            SeedBoard();
            // The 25 s wait outlasts Ann's drop, so the returned screen already shows the host's
            // turn.
            return Play("wait 25", "screen");
        }

        [Fact]
        public void AHostWhoseConnectionDropsPlaysOnAlone()
        {
            HostWithAnn();
            // Dropping Tester's own client (10001) makes the game show an alert and go on alone.
            // After the alert is confirmed, a move still counts.
            this.Server().Disconnect((dynamic)this.Member("10001"));
            Assert.Contains("UI Root/UIAlert/Message: 連線中斷，轉換單人模式。", Play("wait 1", "screen"));
            Play("click UI Root/UIAlert/UIGrid/Btn_Confirm", "wait 1");
            Assert.Contains(B + "UI/Moves: 2", Link("10 11 21 31 32"));
        }

        [Fact]
        public void MembersAreSentBackWhenTheOwnerClosesAndTheTopBarAnswersAgain()
        {
            OpenLobby();
            Play("click " + Rooms + "Cell 0/Join", "wait 3");
            // Mira owns the room Tester joined. Her leaving closes it, so Tester gets an alert and
            // the room page is removed.
            this.Emit(this.Member("10002"), "leave_lobby_room", "{}");
            string screen = Play("wait 1", "screen");
            Assert.Contains("UI Root/UIAlert/Message: The host closed the room.", screen);
            Assert.DoesNotContain("CoopRoom(Clone)", screen);
            // After the alert is confirmed, the top bar's Settings button works again, which the
            // Settings page's title proves.
            Assert.Contains("Settings(Clone)/Title: Settings", Play("click UI Root/UIAlert/UIGrid/Btn_Confirm", "click UI Root/Camera/NavBar/TopBar/Settings", "wait 1", "screen"));
        }

        [Fact]
        public void AnInvitationBannerTakesThePlayerIntoTheRoom()
        {
            ToLobby();
            const string Banner = "UI Root/Camera/Scene/noticeCenter/leftTop/CoopNotice(Clone)";
            // The invitation banner in the notice centre names the stage. Clicking it joins Kai's
            // room as the second member.
            Assert.Contains(Banner + "/Stage: Moon Festival", Screen());
            string room = Play("click " + Banner, "wait 3", "screen");
            Assert.Contains(Room + "Members/M0/Name: Kai", room);
            Assert.Contains(Room + "Members/M1/Name: Tester", room);
        }

        [Fact]
        public void TheLobbyBadgeShowsWhileRoomsAreOpen()
        {
            ToLobby();
            // Waits 5 s so the badges for open rooms are on screen before the check.
            Play("wait 5");
            Assert.Contains("UI Root/Camera/Controllers/Main/Coop/Rooms: coop_rooms", Screen());
            Assert.Contains("UI Root/Camera/NavBar/BottomBar/CoopHelp: coop_help", Screen());
            // The test expects that once these four owners leave no open room remains. After 6 s
            // both the Coop badge and the help badge are gone.
            foreach (string owner in new[] { "10002", "10004", "10006", "10008" }) this.Emit(this.Member(owner), "leave_lobby_room", "{}");
            string screen = Play("wait 6", "screen");
            Assert.DoesNotContain("Coop/Rooms", screen);
            Assert.DoesNotContain("CoopHelp", screen);
        }
    }

    // Other players: the socket stand-in of the running program, its clients and what they were sent.
    static class SocketPlayers
    {
        /// <summary>
        /// Each call repeats the reflection: first the private host field, then the Stubs assembly
        /// in the same load context, then the static Shared field of GameServer.SocketStandIn. The
        /// server is returned as dynamic, so callers reach its members by name.
        /// </summary>
        public static dynamic Server(this HostWorld world)
        {
            object host = typeof(HostWorld).GetField("host", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(world);
            Assembly stubs = AssemblyLoadContext.GetLoadContext(host.GetType().Assembly).Assemblies.First(a => a.GetName().Name == "Stubs");
            return stubs.GetType("GameServer.SocketStandIn").GetField("Shared").GetValue(null);
        }

        public static object Mate(this HostWorld world, string user, string name, int lv)
        {
            // Connect makes a new client, and register names it with a user id, a name and a
            // level, all sent as JSON strings. The client is returned for later Emit and Inbox
            // calls.
            object mate = world.Server().Connect();
            world.Emit(mate, "register", "{\"u\":\"" + user + "\",\"n\":\"" + name + "\",\"lv\":\"" + lv + "\"}");
            return mate;
        }

        public static object Member(this HostWorld world, string user)
        {
            // Searches the server's clients in order by User and returns the first match, or null
            // when no client has that id.
            foreach (dynamic c in world.Server().Clients) if (c.User == user) return c;
            return null;
        }

        /// <summary>
        /// Sends event ev with its JSON body to the server as if the given client had sent it.
        /// </summary>
        public static void Emit(this HostWorld world, object client, string ev, string json) { world.Server().Emit((dynamic)client, ev, json); }

        // What the client was sent, and empties its inbox.
        public static List<string> Inbox(object c)
        {
            dynamic client = c;
            List<string> seen = new List<string>();
            // Each entry becomes the event name, a space, then its body, for example
            // "room_status_response {...}", which is the form the tests match with StartsWith. A
            // second call right after returns an empty list.
            while (client.Inbox.Count > 0) { var m = client.Inbox.Dequeue(); seen.Add(m.Key + " " + m.Value); }
            return seen;
        }

        public static List<string> Received(this HostWorld world)
        {
            List<string> seen = new List<string>();
            // Unlike Inbox, this leaves the server's list as it is. Repeated calls return earlier
            // messages again, so counts taken from it include every message still held.
            foreach (dynamic m in world.Server().Received) seen.Add(m.Key + " " + m.Value);
            return seen;
        }
    }
}
