using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

namespace Game.Tests
{
    public class GuildBossTests : HostWorld
    {
        const string B = "UI Root/Camera/GameSystem/", R = B + "UI/Raid/";
        /// <summary>
        /// Both fields are set by Fight and AriaJoins, and they are dynamic because their types
        /// live in the game's load context.
        /// </summary>
        dynamic socket, aria;

        /// <summary>
        /// Resolves the type through the host's load context as in the guide tests, defaulting to
        /// the game's main assembly.
        /// </summary>
        Type Game(string name, string assembly = "Assembly-CSharp")
        {
            object host = typeof(HostWorld).GetField("host", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
            return AssemblyLoadContext.GetLoadContext(host.GetType().Assembly).LoadFromAssemblyName(new AssemblyName(assembly)).GetType(name);
        }

        // From the raid page's Fight and the team page's Battle into the boss fight (battle log 901); the board is seeded as the battle tests do.
        string Fight()
        {
            ToLobby();
            Play("click UI Root/Camera/NavBar/BottomBar/Guild", "wait 3", "click UI Root/Camera/Controllers/Guild(Clone)/Boss", "wait 3", "click UI Root/UIAlert/UIGrid/Btn_Confirm",
                 "click UI Root/Camera/Controllers/Guild(Clone)/GuildRaid(Clone)/Stage/Fight", "wait 3", "click UI Root/Camera/Controllers/Guild(Clone)/TeamEditor(Clone)/Frame/Battle");
            MethodInfo find = Game("UnityEngine.Object", "Stubs").GetMethod("FindObjectOfType", new[] { typeof(Type) });
            dynamic core = null;
            // Up to 100 polls of 0.1 each. If no CoreGameSystem is found, core stays null and the
            // seeding call throws.
            for (int i = 0; i < 100 && core == null; i++) { Play("wait 0.1"); core = find.Invoke(null, new object[] { Game("CoreGameSystem") }); }
            core._arcR.RenewTable("seed");
            socket = Game("GameServer.SocketStandIn", "Stubs").GetField("Shared").GetValue(null);
            return Play("wait 8", "screen");
        }

        // Aria, another member of the guild, comes into the same fight.
        void AriaJoins()
        {
            // Registers a connection as user 10002 and joins log 901 with pet 1045, the pet listed
            // in the second wave of the join_battle answer.
            aria = socket.Connect();
            socket.Emit(aria, "register", "{\"u\":\"10002\",\"n\":\"Aria\",\"lv\":\"20\"}");
            socket.Emit(aria, "join_battle", "{\"pet_id\":\"1045\",\"battle_log_id\":\"901\"}");
        }

        string Round()
        {
            // These are fixed links on the seeded board; in the first test one such round deals
            // 2185 damage.
            foreach (string move in new[] { "10 11 21 31 32", "20 21 32 33 42", "34 43 44" })
                Play("drag " + string.Join(" ", move.Split(' ').Select(c => B + "Board/Connects/" + c)), "wait 3");
            return Play("wait 12", "screen");
        }

        List<string> Received()
        {
            // Flattens each received message into "key value" text, which the asserts match whole
            // or by prefix.
            List<string> seen = new List<string>();
            foreach (dynamic m in socket.Received) seen.Add(m.Key + " " + m.Value);
            return seen;
        }

        [Fact]
        public void TheGuildFightsTheBossTogetherAndTheWinIsReportedBeforeGoingBackToTheRaid()
        {
            // The join_battle answer leaves the first wave's pet at 0 HP and gives the floor's pet
            // 3000 HP, which is the bar shown on entry.
            File.WriteAllText(Path.Combine(Data, "socket", "join_battle.json"),
                "{\"current_waves\":[{\"pets\":[{\"pet_id\":\"1050\",\"current_hp\":0}]},{\"pets\":[{\"pet_id\":\"1045\",\"level\":20,\"current_hp\":3000,\"current_atk\":10,\"cd\":3}]}]}");
            Assert.Contains(B + "UI/enemyHpBar/label: 3000/3000", Fight());
            Assert.Contains(Requests(), r => r.StartsWith("api/coop/battle/9001/create e="));
            Assert.Contains("join_battle {\"pet_id\":\"1028\",\"battle_log_id\":\"901\",\"battle_coop_id\":\"902\"}", Received());
            AriaJoins();
            // The other member's round ends first with 1000 damage, and the room then counts two
            // members.
            socket.Emit(aria, "battle_round_end", "{\"battle_log_id\":\"901\",\"wave_id\":1,\"wave\":[{\"pet_id\":\"1045\",\"damage\":1000,\"heal\":0}]}");
            Assert.Contains(R + "Members: 2", Play("wait 1", "screen"));
            // Tester's round leaves the floor 815 HP; Aria's 1000 ends it
            Assert.Contains(B + "DrawAfter/CoreGameSystem.prefabWin(Clone): Victory", Round());
            // The client reports its own 2185 on pet 1045 over the socket and sends the same
            // figure as mission 3 progress.
            Assert.Contains(Received(), r => r.StartsWith("battle_round_end") && r.Contains("\"wave\":[{\"pet_id\":\"1045\",\"damage\":2185,\"heal\":0}]"));
            Assert.Contains("api/guild/update_guild_boss_mission mission_id=3&progress=2185", Requests());
            string end = Requests().Single(r => r.StartsWith("api/coop/battle/902/end battle_log_id=901&e="));
            // The e value of the end request is URL-escaped Base64 of JSON; decoding it shows
            // is_win set to 1.
            Assert.Contains("\"is_win\":\"1\"", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(Uri.UnescapeDataString(end.Split("e=")[1]))));
            string raid = Play("click " + B + "DrawAfter/CoreGameSystem.prefabResultPage(Clone)/Confirm", "wait 10", "screen");
            Assert.Contains("UI Root/Camera/Controllers/Guild(Clone)/GuildRaid(Clone)/Stage/Floor: Floor 2", raid);
        }

        [Fact]
        public void AFailedMissionUpdateIsNotRetriedAndTheFightStillEnds()
        {
            // The mission update answers error 99. The fight at 2000 HP falls to one 2185 round,
            // the end request is still sent, and only one mission update is made.
            File.WriteAllText(Path.Combine(Data, "guild", "update_guild_boss_mission.json"), "{\"error_code\":99}");
            File.WriteAllText(Path.Combine(Data, "socket", "join_battle.json"),
                "{\"current_waves\":[{\"pets\":[{\"pet_id\":\"1050\",\"current_hp\":0}]},{\"pets\":[{\"pet_id\":\"1045\",\"level\":20,\"current_hp\":2000,\"current_atk\":10,\"cd\":3}]}]}");
            Fight();
            string won = Round();
            Assert.Contains(Requests(), r => r.StartsWith("api/coop/battle/902/end "));
            Assert.Single(Requests(), r => r.StartsWith("api/guild/update_guild_boss_mission "));
            Assert.Contains(B + "DrawAfter/CoreGameSystem.prefabWin(Clone): Victory", won);
        }

        [Fact]
        public void ARaidBoostInBattleDoublesTheAttackOfAllAndIsUsedOnce()
        {
            Fight();
            // The boost popup names the buff, and confirming emits guild_boss_buff_trigger for
            // guild g1 and log 901. A buff timer then shows, the popup closes, and Boost refuses a
            // second click.
            string popup = Play("click " + R + "Boost", "wait 1", "screen");
            Assert.Contains(R + "BoostPopup/Name: War Cry", popup);
            Assert.Contains(R + "BoostPopup/Text: All attack x2 for 10 minutes", popup);
            string used = Play("click " + R + "BoostPopup/Confirm", "wait 2", "screen");
            Assert.Contains("guild_boss_buff_trigger {\"guild_id\":\"g1\",\"buff_id\":\"1\",\"battle_log_id\":\"901\"}", Received());
            Assert.Contains(R + "Buffs/Grid/Buff(Clone)/Timer: ", used);
            Assert.DoesNotContain(R + "BoostPopup", used);
            Assert.Contains("cannot click", Play("click " + R + "Boost"));
            // twice the 2185 of a plain round: the floor falls to Tester alone and the boss comes on
            string boss = Round();
            // Wave 3 of 3 with a fresh 50000 HP bar shows the floor fell to the one doubled round.
            Assert.Contains(B + "UI/battleWave/wave: 3/3", boss);
            Assert.Contains(B + "UI/enemyHpBar/label: 50000/50000", boss);
        }

        [Fact]
        public void TheRaidRoomCountIsAskedEveryTenSecondsAndDropsWhenAMemberLeaves()
        {
            Fight();
            AriaJoins();
            // The count rises to 2 when the other member joins. After the disconnect, a ten-second
            // wait is enough for the count to drop to 1, and the client has sent
            // guild_crusade_player_count for log 901.
            Assert.Contains(R + "Members: 2", Play("wait 1", "screen"));
            socket.Disconnect(aria);
            Assert.Contains(R + "Members: 1", Play("wait 10", "screen"));
            Assert.Contains("guild_crusade_player_count {\"battle_log_id\":\"901\"}", Received());
        }
    }
}
