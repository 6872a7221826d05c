/*
 * Drives the arena screens of the hosted game through scripted UI commands, then checks the
 * resulting screen text and the requests the game sent. Each test first rewrites the JSON answer
 * files under Data with Change or direct writes, and only then calls Arena, which goes to the
 * lobby, opens the arena, runs the given commands and ends with a screen dump. Report turns a sent
 * request's base64 "e=" field back into JSON text. Scene reads the stub engine's current scene
 * name from the copy of the Stubs assembly that lives in the host's load context.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using Xunit;

namespace Game.Tests
{
    public class ArenaTests : HostWorld
    {
        /// <summary>
        /// Path prefixes of UI objects. A child name appended to one of them gives the full path,
        /// used both in "click" commands and in the "path: value" lines of a screen dump. Confirm
        /// is already a complete command. R is the result page under G, and two tests shadow R with
        /// a local of their own.
        /// </summary>
        const string A = "UI Root/Camera/Controllers/Main/Arena(Clone)/", Bt = A + "Battle/", Team = "UI Root/Camera/Controllers/Main/TeamEditor(Clone)/",
            Confirm = "click UI Root/UIAlert/UIGrid/Btn_Confirm", G = "UI Root/Camera/GameSystem/", R = G + "DrawAfter/CoreGameSystem.prefabResultPage(Clone)/";

        /// <summary>
        /// Always starts from the lobby and the arena entry, then appends "screen", so the returned
        /// text is the screen after the given lines. With no lines it is the arena as first opened.
        /// </summary>
        string Arena(params string[] lines)
        {
            ToLobby();
            Play("click UI Root/Camera/Controllers/Main/Arena", "wait 3");
            return Play(lines.Concat(new[] { "screen" }).ToArray());
        }

        /// <summary>
        /// A plain text Replace on Data/path.json that changes every occurrence. If `from` is not
        /// found, the file stays as it was and the test runs on the default answer, so the literal
        /// must match the file's exact formatting.
        /// </summary>
        void Change(string path, string from, string to)
        {
            string file = Path.Combine(Data, path + ".json");
            File.WriteAllText(file, File.ReadAllText(file).Replace(from, to));
        }

        string Scene()
        {
            // The private "host" field is read by reflection. The Stubs assembly is then looked up
            // in the host assembly's own load context, so the static SceneName read is the one in
            // that context and not in any copy loaded elsewhere. First throws if no Stubs assembly
            // is loaded there.
            object host = typeof(HostWorld).GetField("host", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
            return AssemblyLoadContext.GetLoadContext(host.GetType().Assembly).Assemblies.First(a => a.GetName().Name == "Stubs").GetType("UnityEngine.Engine").GetProperty("SceneName").GetValue(null).ToString();
        }

        string Report(string path)
        {
            // Single requires exactly one request starting with the prefix, which is why callers
            // end it with a space or a field such as battle_log_id: that keeps start and end
            // requests apart.
            string end = Requests().Single(r => r.StartsWith(path));
            // Everything after the first "e=" up to the end of the request is base64-decoded as
            // UTF-8, so "e" has to be the last field sent.
            return Encoding.UTF8.GetString(Convert.FromBase64String(end.Substring(end.IndexOf("e=") + 2)));
        }

        [Fact]
        public void ArenaShowsRankPointsTicketsSeasonEndAndOpponents()
        {
            // Replaces the fixed season end in pvp_init with now plus 3 days and 5.5 hours. The
            // extra half hour keeps the remaining time inside the fifth whole hour while the test
            // runs, so the label still reads "3 day 5 hour".
            Change("pvp/pvp_init", "2099-12-31 00:00:00", DateTime.Now.AddDays(3).AddHours(5.5).ToString("yyyy-MM-dd HH:mm:ss"));
            string arena = Arena();
            Assert.Contains(Bt + "Rank: PVPIcon_Back_C", arena);
            // 1450 is the default elo_score in pvp_init, as the RankFollowsThePoints edit shows.
            // It is drawn against the next band's threshold of 1600.
            Assert.Contains(Bt + "Score/Value: 1450/1600", arena);
            Assert.Contains(Bt + "Tickets/Value: [B1FF00]3[-]/5", arena);
            Assert.Contains(Bt + "Season/Value: 3 day 5 hour", arena);
            Assert.Contains(Bt + "Opponents/1/Name: Mira", arena);
            Assert.Contains(Bt + "Opponents/1/Rank: PVPIcon_Back_B", arena);
            Assert.Contains(Bt + "Opponents/3/Points: 1280", arena);
            Assert.Contains("api/pvp/get_user_pvp_opponents tutorial=0", Requests());
        }

        /// <summary>
        /// The cases sit on band edges. 2000 is S, capped at 2000/2000. 1800 is A against 2000.
        /// 1799.6 is shown truncated to 1799 and stays B against 1800 instead of rounding up into
        /// A. 1399 is D against 1400.
        /// </summary>
        [Theory]
        [InlineData("2000", "PVPIcon_Back_S", "2000/2000")]
        [InlineData("1800", "PVPIcon_Back_A", "1800/2000")]
        [InlineData("1799.6", "PVPIcon_Back_B", "1799/1800")]
        [InlineData("1399", "PVPIcon_Back_D", "1399/1400")]
        public void RankFollowsThePoints(string points, string rank, string bar)
        {
            Change("pvp/pvp_init", "\"elo_score\":1450", "\"elo_score\":" + points);
            string arena = Arena();
            Assert.Contains(Bt + "Rank: " + rank, arena);
            Assert.Contains(Bt + "Score/Value: " + bar, arena);
        }

        [Fact]
        public void RefreshBringsNewOpponentsFreeThenForGems()
        {
            // One refresh leaves only the first opponent slot filled, and it sends
            // refresh_opponent.
            string arena = Arena("click " + Bt + "Refresh", "wait 2");
            Assert.Contains(Bt + "Opponents/1/Name: Sora", arena);
            Assert.DoesNotContain(Bt + "Opponents/2/Name", arena);
            Assert.Contains(Bt + "Refresh/Free/Value: 3/5", arena);
            Assert.Contains("api/pvp/refresh_opponent", Requests());
            // Five more refreshes bring the paid cost label up to 40. Four after that raise it to
            // 160.
            Assert.Contains(Bt + "Refresh/Cost/Value: 40", Play("click " + Bt + "Refresh", "wait 2", "click " + Bt + "Refresh", "wait 2", "click " + Bt + "Refresh", "wait 2", "click " + Bt + "Refresh", "wait 2", "click " + Bt + "Refresh", "wait 2", "screen"));
            Assert.Contains(Bt + "Refresh/Cost/Value: 160", Play("click " + Bt + "Refresh", "wait 2", "click " + Bt + "Refresh", "wait 2", "click " + Bt + "Refresh", "wait 2", "click " + Bt + "Refresh", "wait 2", "screen"));
        }

        [Fact]
        public void ChallengeIsFoughtInTurnsToAReportedWinAndBackToTheArena()
        {
            // Challenge opens the team editor on team 6. Its Battle button then loads the Game_PVP
            // scene, checked through Scene.
            Assert.Contains(Team + "Team/Info/Name: Team 6", Arena("click " + Bt + "Opponents/1/Challenge", "wait 3"));
            Play("click " + Team + "Frame/Battle", "wait 3");
            Assert.Equal("Game_PVP", Scene());
            // The trailing space after "start" matches only the start request's own line. The
            // decoded body carries the chosen pet, the opponent and the skill-complement meta.
            string start = Report("api/pvp/battle/PVP/start ");
            Assert.Contains("\"pet_serial_ids\":[\"s1\"]", start);
            Assert.Contains("\"opponent_user_id\":\"10002\"", start);
            Assert.Contains("\"my_team_skill_complement_meta\":", start);
            // Sixty seconds let the turn-based fight run to its end with no input.
            string result = Play("wait 60", "screen");
            Assert.Contains(G + "UI/enemyHpBar/label: 0/1543", result);
            Assert.Contains(G + "DrawAfter/CoreGameSystem.prefabWin(Clone): Victory", result);
            Assert.Contains(R + "PvP/Score: + 18", result);
            // 1450 + 18 = 1468, still shown against 1600.
            Assert.Contains(R + "PvP/Points: 1468/1600", result);
            Assert.Contains(R + "PvP/Ranking: + 3", result);
            // The end request is picked out by the battle_log_id it carries.
            Assert.Contains("\"is_win\":\"1\"", Report("api/pvp/battle/PVP/end battle_log_id=801&"));
            // Confirming the result page returns to the arena with the opponent list shown again.
            Assert.Contains(Bt + "Opponents/1/Name: Mira", Play("click " + R + "Confirm", "wait 8", "screen"));
        }

        [Fact]
        public void AStrongerOpponentWinsAndTheLossIsReported()
        {
            // start.json holds {"e":"..."}, so splitting on quotes puts the base64 payload at
            // index 3. Every "level":14 and "level":12 in the decoded JSON becomes 60, and the
            // text is re-encoded into the same shape.
            string file = Path.Combine(Data, "pvp/battle/PVP/start.json");
            string e = Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(file).Split('"')[3])).Replace("\"level\":14", "\"level\":60").Replace("\"level\":12", "\"level\":60");
            File.WriteAllText(file, "{\"e\":\"" + Convert.ToBase64String(Encoding.UTF8.GetBytes(e)) + "\"}");
            // The end answer carries negative deltas, so the result page shows 1450 - 12 = 1438.
            File.WriteAllText(Path.Combine(Data, "pvp/battle/PVP/end.json"), "{\"pvp_score\":-12,\"pvp_ranking\":-2}");
            string result = Arena("click " + Bt + "Opponents/1/Challenge", "wait 3", "click " + Team + "Frame/Battle", "wait 60");
            Assert.Contains(G + "UI/playerHpBar/label: 0/1730", result);
            Assert.Contains(G + "DrawAfter/CoreGameSystem.prefabLose(Clone): Defeat", result);
            Assert.Contains(R + "PvP/Score: - 12", result);
            Assert.Contains(R + "PvP/Points: 1438/1600", result);
            Assert.Contains("\"is_win\":\"0\"", Report("api/pvp/battle/PVP/end "));
        }

        [Fact]
        public void ReplayPlaysARecordedBattleAndReportsNothing()
        {
            string replay = Arena("click " + Bt + "Records", "wait 2", "click " + A + "Records(Clone)/Board/View/Grid/Cell 0/Replay", "wait 60");
            Assert.Contains(G + "UI/enemyHpBar/label: 0/794", replay);
            Assert.Contains(G + "DrawAfter/CoreGameSystem.prefabWin(Clone): Victory", replay);
            Assert.Contains("api/pvp/get_pvp_replay battle_log_id=701", Requests());
            // A replay only fetches the recorded log with get_pvp_replay. No battle start or end
            // request is sent.
            Assert.DoesNotContain(Requests(), r => r.StartsWith("api/pvp/battle/"));
            Assert.Contains(Bt + "Records/Label", Play("click " + R + "Confirm", "wait 8", "screen"));
        }

        [Fact]
        public void RefillFillsTheTicketsAndTheCooldownIsClearedForGems()
        {
            // The last use is set 90 seconds in the past, so the cooldown is running. The status
            // then shows a remaining time beginning "08:", and a challenge is refused with a
            // popup.
            Change("pvp/pvp_init", "\"pvp_last_used_time\":0", "\"pvp_last_used_time\":" + DateTimeOffset.UtcNow.AddSeconds(-90).ToUnixTimeSeconds());
            string arena = Arena("click " + Bt + "Opponents/1/Challenge", "wait 1");
            Assert.Contains(Bt + "Status:  Cooldown:[FF2B00]08:", arena);
            Assert.Contains("PopupAlert(Clone)/Text: [eb3b1e]Wait for the cooldown to end.[-]", arena);
            // Clearing the cooldown asks for confirmation at a price of 20 gems.
            Assert.Contains("UI Root/UIAlert/Message: Confirm Reset?\\nGems x20", Play("click " + Bt + "ClearCooldown", "wait 1", "screen"));
            // The first Confirm clears the cooldown. Refill then opens a second alert, and the
            // second Confirm fills the tickets to 5/5. Both buttons disappear once they are no
            // longer needed.
            arena = Play(Confirm, "wait 2", "click " + Bt + "Tickets/Refill", "wait 1", Confirm, "wait 2", "screen");
            Assert.Contains(Bt + "Status: Ready to challenge", arena);
            Assert.DoesNotContain(Bt + "ClearCooldown", arena);
            Assert.Contains(Bt + "Tickets/Value: [B1FF00]5[-]/5", arena);
            Assert.DoesNotContain(Bt + "Tickets/Refill", arena);
            // Exactly one clear request and one refill request are sent, in that order.
            Assert.Equal(new[] { "api/pvp/clear_pvp_battle_cd", "api/pvp/refill_pvp" }, Requests().Where(r => r.StartsWith("api/pvp/clear") || r.StartsWith("api/pvp/refill")));
        }

        [Fact]
        public void TooFewGemsToClearTheCooldownOffersGemsAndSendsNothing()
        {
            // 10 gems are below the 20-gem price of a clear.
            Change("init", "\"gems\":300", "\"gems\":10");
            // Last use is set to now, so the cooldown is at its full length and the ClearCooldown
            // button is on screen.
            Change("pvp/pvp_init", "\"pvp_last_used_time\":0", "\"pvp_last_used_time\":" + DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            Assert.Contains("UI Root/UIAlert/Title: Not enough gems", Arena("click " + Bt + "ClearCooldown", "wait 1"));
            Assert.DoesNotContain(Requests(), r => r.StartsWith("api/pvp/clear"));
        }

        [Fact]
        public void NoChallengeWithoutTickets()
        {
            // "pvp":3 is the ticket count shown as 3/5. Setting it to 0 makes every challenge fail
            // with a popup and keeps the team editor closed.
            Change("pvp/pvp_init", "\"pvp\":3", "\"pvp\":0");
            Assert.Contains("PopupAlert(Clone)/Text: [ff0000] Challenges: none left[-]", Arena("click " + Bt + "Opponents/2/Challenge", "wait 1"));
            Assert.DoesNotContain("TeamEditor", Screen());
        }

        [Fact]
        public void ChangedDefenceTeamIsSentWithItsBonds()
        {
            // Defence opens the team editor on team 7 rather than the attack team 6.
            string team = Arena("click " + Bt + "Defence", "wait 3");
            Assert.Contains(Team + "Team/Info/Name: Team 7", team);
            // Replaces the second pet with the pet list's first cell, confirms, and goes back.
            // Leaving the editor is what triggers the team update and the skill-complement
            // request.
            Play("click " + Team + "Team/Info/Pets/Pet2", "wait 3", "click UI Root/Camera/Controllers/Main/PetList(Clone)/List/View/Grid/Cell 0", "wait 1",
                "click UI Root/Camera/Controllers/Main/PetList(Clone)/Confirm", "wait 3", "click UI Root/Camera/NavBar/BackButton", "wait 3");
            Assert.Contains("api/me/pet-team/update pet_team[0]=s1&pet_team[1]=s3&team_id=7", Requests());
            Assert.Contains(Requests(), r => r.StartsWith("api/pvp/user/10001/update-skill-complement skill_complement_meta="));
        }

        [Fact]
        public void RecordsListAttacksAndDefences()
        {
            string records = Arena("click " + Bt + "Records", "wait 2");
            string R = A + "Records(Clone)/Board/";
            Assert.Contains(R + "View/Grid/Cell 0/Name: Mira", records);
            Assert.Contains(R + "View/Grid/Cell 0/Result: [AEFF00]WIN[-]", records);
            Assert.Contains(R + "View/Grid/Cell 0/Points: [AEFF00]+15[-]", records);
            records = Play("click " + R + "Tabs/Defence", "wait 1", "screen");
            Assert.Contains(R + "View/Grid/Cell 0/Name: Dario", records);
            Assert.Contains(R + "View/Grid/Cell 0/Points: [FF2B00]-9[-]", records);
        }

        [Fact]
        public void RankingsShowTheTopLastSeasonAndFriends()
        {
            string R = A + "Ranking/";
            string ranking = Arena("click " + A + "Tabs/Ranking", "wait 3");
            Assert.Contains(R + "Mine: My ranking: [B1FF00]12[-]", ranking);
            Assert.Contains(R + "View/Grid/Cell 0/Name: Kael", ranking);
            Assert.Contains(R + "View/Grid/Cell 1/Name: Mira", ranking);
            Assert.Contains(R + "Top/Grid/1/m_PlayerName: Kael", ranking);
            Assert.Contains(R + "Top/Grid/1/m_EloPoint: 2080", ranking);
            // Opening the tab requests the current, previous and friend rankings in that order.
            // Split(' ')[1] keeps only the field part of each request.
            Assert.Equal(new[] { "type=current", "type=previous", "type=friend" }, Requests().Where(r => r.StartsWith("api/pvp/get_ranking_list")).Select(r => r.Split(' ')[1]));
            // Switch shows the friend ranking, which holds a single entry.
            ranking = Play("click " + R + "Switch", "wait 1", "screen");
            Assert.Contains(R + "View/Grid/Cell 0/Name: Mira", ranking);
            Assert.DoesNotContain(R + "View/Grid/Cell 1/Name", ranking);
            // The expected value is the number of whole days since a fixed login time in the
            // friend's answer, printed before the label's suffix.
            int days = (DateTime.UtcNow - new DateTime(2026, 12, 1, 8, 0, 0)).Days;
            Assert.Contains(A + "FDDetailPanel(Clone)/Board/Login: " + days + "天前", Play("click " + R + "View/Grid/Cell 0", "wait 2", "screen"));
        }

        [Fact]
        public void SeasonAndDailyRewardsAndLastSeasonInTheProfile()
        {
            string S = A + "SeasonRewards(Clone)/";
            string rewards = Arena("click " + Bt + "Rewards", "wait 2");
            Assert.Contains(S + "Season/Ranking: [623204]My ranking: [-][A20706]12[-][623204][-]", rewards);
            Assert.Contains(S + "Season/Mine/RewardIconPrefab(Clone)/Amount: 100", rewards);
            Assert.Contains(S + "Season/View/Grid/Cell 1/Rewards/RewardIconPrefab(Clone)/Amount: 300", rewards);
            // The Personal tab shows the player's band (C at the default 1450) and the reward for
            // each band.
            rewards = Play("click " + S + "Board/Personal", "wait 1", "screen");
            Assert.Contains(S + "Personal/Rank: PVPIcon_Back_C", rewards);
            Assert.Contains(S + "Personal/Mine/RewardIconPrefab(Clone)/Amount: 100", rewards);
            Assert.Contains(S + "Personal/S/RewardIconPrefab(Clone)/Amount: 300", rewards);
            // After closing the rewards, the profile opened from the top bar shows the previous
            // season's ranking and score.
            string profile = Play("click " + S + "Board/Close", "wait 1", "click UI Root/Camera/NavBar/TopBar/Name", "wait 2", "screen");
            Assert.Contains("Profile(Clone)/Info/lastPvpRanking: 9", profile);
            Assert.Contains("Profile(Clone)/Info/lastPvpScore: 1512", profile);
        }

        [Fact]
        public void HonourBuysGoodsUpToTheirLimitAndTheFilterKeepsTheKindsPicked()
        {
            // Splices one more gift in before the store list's closing "]}", so it becomes the
            // last item.
            Change("pvp/get_store_list", "]}", ",{\"gift_id\":4,\"sort\":4,\"asset_type\":5,\"asset_id\":\"201\",\"value\":2,\"exploits_cost\":50,\"qty_limit\":-1,\"expiry_time\":2000000000}]}");
            string E = A + "Exchange/", M = A + "MultiPurchase(Clone)/", F = A + "ItemFilter(Clone)/Board/";
            string shop = Arena("click " + A + "Tabs/Exchange", "wait 3");
            Assert.Contains(E + "Honour: 800", shop);
            Assert.Contains(E + "Items/View/Grid/Cell 0/Name: Gems", shop);
            Assert.Contains(E + "Items/View/Grid/Cell 2/SoldOut: sold_out", shop);
            // A sold-out cell only raises an alert; the Confirm in the next step dismisses it.
            Assert.Contains("UI Root/UIAlert/Message: This item is sold out.", Play("click " + E + "Items/View/Grid/Cell 2", "wait 1", "screen"));
            // A buyable cell opens the multi-purchase panel at amount 1 of its limit of 2.
            Assert.Contains(M + "Amount: 1/2", Play(Confirm, "wait 1", "click " + E + "Items/View/Grid/Cell 0", "wait 1", "screen"));
            shop = Play("click " + M + "OK", "wait 2", "screen");
            // 800 - 500 = 300 honour is spent for one item, and the limit drops to 1/2 left.
            Assert.Contains(E + "Honour: 500", shop);
            Assert.Contains(E + "Items/View/Grid/Cell 0/Left: [4E3D33]1/2[-]", shop);
            // Cell 0 is gift_id 2, so the grid order follows the store's sort rather than the ids.
            Assert.Equal(new[] { "api/pvp/purchase_gift amount=1&gift_id=2" }, Requests().Where(r => r.StartsWith("api/pvp/purchase_gift")));
            // Picking only the Fragment kind in the filter leaves a single item in the grid.
            shop = Play("click UI Root/Camera/NavBar/TitleBar/sortBtn", "wait 1", "click " + F + "Controller/Fragment", "click " + F + "OK", "wait 1", "screen");
            Assert.Contains(E + "Items/View/Grid/Cell 0/Name: Dragon Scale", shop);
            Assert.DoesNotContain(E + "Items/View/Grid/Cell 1/", shop);
        }
    }
}
