using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using Xunit;

namespace Game.Tests
{
    public class BattleTests : HostWorld
    {
        const string B = "UI Root/Camera/GameSystem/", Page = B + "DrawAfter/CoreGameSystem.prefabResultPage(Clone)/", Alert = "UI Root/UIAlert/UIGrid/";
        static readonly string[] Round1 = { "10 11 21 31 32", "20 21 32 33 42", "34 43 44" }, Round2 = { "23 24 34 44 54", "10 20 30", "33 42 43 53" };

        // From the lobby into battle 101 as the stage pages do (BattleManager.PrepareBattle, MainGameController.initBattleScene), the board seeded.
        string Enter(string seed = "seed")
        {
            ToLobby();
            object host = typeof(HostWorld).GetField("host", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
            AssemblyLoadContext context = AssemblyLoadContext.GetLoadContext(host.GetType().Assembly);
            Func<string, Type> game = name => context.LoadFromAssemblyName(new AssemblyName("Assembly-CSharp")).GetType(name);
            game("GameEngine_Battle.BattleManager").GetMethod("PrepareBattle").Invoke(null,
                new[] { Activator.CreateInstance(game("GameEngine_Battle.BattleObject"), "101"), Enum.Parse(game("RestorePageId"), "None"), null });
            game("MainGameController").GetMethod("initBattleScene").Invoke(null, null);
            MethodInfo find = context.LoadFromAssemblyName(new AssemblyName("Stubs")).GetType("UnityEngine.Object").GetMethod("FindObjectOfType", new[] { typeof(Type) });
            dynamic core = null;
            for (int i = 0; i < 100 && core == null; i++) { Play("wait 0.1"); core = find.Invoke(null, new object[] { game("CoreGameSystem") }); }
            core._arcR.RenewTable(seed);
            return Play("wait 8", "screen");
        }

        // Drags a finger across the board's cells ("xy": column, row), then waits for the move to end.
        string Link(string cells, float wait = 3) { return Play("drag " + string.Join(" ", cells.Split(' ').Select(c => B + "Board/Connects/" + c)), "wait " + wait, "screen"); }

        string Report(string path = "api/battle/101/end")
        {
            string fields = Requests().Last(r => r.StartsWith(path + " "));
            return Encoding.UTF8.GetString(Convert.FromBase64String(Uri.UnescapeDataString(fields.Split("e=")[1].Split('&')[0])));
        }

        void Answer(string path, string json) { Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Data, path))); File.WriteAllText(Path.Combine(Data, path), json); }

        // A lone enemy that takes no harm to speak of and strikes the whole team down when its turn comes (after the first round).
        void StrongEnemy()
        {
            string start = "{\"battle_log_id\":\"502\",\"waves\":[{\"pets\":[{\"pet_id\":\"1050\",\"cd\":1,\"current_hp\":99999,\"current_atk\":5000}]}]}";
            Answer("battle/101/start.json", "{\"e\":\"" + Convert.ToBase64String(Encoding.UTF8.GetBytes(start)) + "\"}");
            Answer("battle/101/end.json", "{\"exp\":0,\"coins\":0}");
        }

        [Fact]
        public void WinningBothWavesReportsTheBattleShowsTheResultsAndGoesBackToTheLobby()
        {
            string start = Enter();
            Assert.Contains(Requests(), r => r.StartsWith("api/battle/101/start e="));
            Assert.Contains(B + "UI/battleWave/wave: 1/2", start);
            Assert.Contains(B + "UI/Moves: 3", start);
            foreach (string move in Round1) Link(move);
            Assert.Contains(B + "UI/battleWave/wave: 2/2", Play("wait 12", "screen"));
            foreach (string move in Round2) Link(move);
            string result = Play("wait 9", "screen");
            Assert.Contains(B + "DrawAfter/CoreGameSystem.prefabWin(Clone): Victory", result);
            Assert.Contains(Page + "Exp: + 700", result);
            Assert.Contains(Page + "Rewards/ResultPage._itemIconPrefab(Clone)/Amount: 2", result);
            Assert.Contains(Page + "Rewards/Missions/2/Crown: Crown_On_B", result);
            Assert.Contains(Page + "Rewards/Missions/3/Crown: Crown_Off_B", result);
            Assert.Contains(B + "DrawAfter/RankUp(Clone)/levelLabel: 12 → 13", result);
            string report = Report();
            Assert.Contains("\"is_win\":\"1\"", report);
            Assert.Contains("\"missions\":[\"m1\",\"m2\"]", report);
            Play("click " + B + "DrawAfter/RankUp(Clone)/Close", "wait 1", "click " + Page + "Confirm", "wait 6");
            string lobby = Screen();
            Assert.Contains("UI Root/Camera/NavBar/TopBar/Rank: 13", lobby);
            Assert.Contains("UI Root/Camera/NavBar/TopBar/Coins: 5,300", lobby);
        }

        [Fact]
        public void LosingTheTeamOffersARevivalThenShowsTheDefeat()
        {
            StrongEnemy();
            Enter();
            foreach (string move in Round1) Link(move);
            string dead = Play("wait 6", "screen");
            Assert.Contains(B + "UI/playerHpBar/label: 0/1997", dead);
            Assert.Contains("UI Root/UIAlert/Message: 使用鑽石復活?\\ngem x50", dead);
            string result = Play("click " + Alert + "Btn_Cancel", "wait 6", "screen");
            Assert.Contains(B + "DrawAfter/CoreGameSystem.prefabLose(Clone): Defeat", result);
            Assert.Contains(Page + "Suggestion/Summon/Label: Summon pets", result);
            Assert.Contains("\"is_win\":\"0\"", Report());
            Assert.DoesNotContain(Requests(), r => r.StartsWith("api/battle/revive"));
            Play("click " + Page + "Confirm", "wait 6");
            Assert.Contains("UI Root/Camera/NavBar/BottomBar/Main/Label: Lobby", Screen());
        }

        [Fact]
        public void RevivingForGemsBringsTheTeamBackForTheNextRound()
        {
            StrongEnemy();
            Enter();
            foreach (string move in Round1) Link(move);
            string alive = Play("wait 6", "click " + Alert + "Btn_Confirm", "wait 5", "screen");
            Assert.Contains("api/battle/revive battle_log_id=502", Requests());
            Assert.Contains(B + "UI/playerHpBar/label: 1997/1997", alive);
            Assert.Contains(B + "UI/Moves: 3", alive);
            Assert.DoesNotContain("prefabLose", alive);
        }
    }
}
