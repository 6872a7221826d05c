/*
 * PVP battle mode that uses the attack team, or the recorded team and action script when
 * replaying, and places four pets on each side in mirrored positions. StartBattle lays out player
 * icons by slot and moves the game to GAME_WORK. Each turn change flips isPlayerTurn, takes the
 * next acting index from a refillable order list and gives every pet on that side its target
 * order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleMode_PVP : BattleMode
{
    /// <summary>
    /// Key looked up in the replay action script to find the stored seed value.
    /// </summary>
    public static string SeedKey = "98uy23ghv3qwdrjjkfop";

    public bool isReplay = false;
    public int turn = 0;
    public bool isPlayerTurn;
    public int pIndex;
    public int eIndex;
    public List<int> pOrder = new List<int>();
    public List<int> eOrder = new List<int>();

    #region Basic
    public override bool HasEaster { get { return false; } }

    public override IEnumerator StartSystem()
    {
        yield return StartCoroutine(base.StartSystem());
        isReplay = battle.Meta.IsReplay;
        if (isReplay)
        {
            team = battle.Meta.Replay_MyTeam;
            SimpleJSON.JSONNode js = battle.Meta.Replay_PVPActionScript;
            if (js != null && js[SeedKey] != null)
            {
                // Reseeds core._arcR's table from the bundle identifier joined with the stored
                // value; without that value, the table is left as it is.
                string seed = Application.bundleIdentifier + js[SeedKey].Value;
                core._arcR.RenewTable(seed);
            }
        }
        else
        {
            team = me.battleTeams[me.localSetting.PVP_ATK_TeamID];
        }

        plyPos = new Vector3[]
        {
			new Vector3(-120, 287, 300),
			new Vector3(-150, 181, 200),
			new Vector3(-220, 348, 400),
			new Vector3(-240, 100, 100)
		};

        enyPos = new Vector3[]
        {
			new Vector3( 120, 287, 300),
			new Vector3( 150, 181, 200),
			new Vector3( 220, 348, 400),
			new Vector3( 240, 100, 100)
		};
    }

    public override IEnumerator StartBattle()
    {
        yield return StartCoroutine(base.StartBattle());

        // Icon offsets are indexed by each pet's listIndex, so only slots 0 to 3 have positions.
        float[] x = new float[] { -113, -113, -222, -222 };
        float[] y = new float[] { 25, -109, 72, -160 };
        foreach (Pet pet in core.GetPlayerTeam())
        {
            int idx = pet.listIndex;
            var icon = pet.battleIcon;
            if (icon != null)
            {
                icon.transform.localPosition = new Vector3(x[idx], y[idx], 0);
                icon.setupIcon(pet.PetData, PetIconController_v2.Mode.BattleIconPVP, isPVPMode: true);
            }
        }

        core.changeGameState(GameState.GAME_WORK);
    }
    #endregion Basic

    public void PlayerEndTurn()
    {
        isPlayerTurn = false;
        List<Pet> team = new List<Pet>(core.GetPlayerTeam());
        // When the order list is empty it is refilled from Utility.Range over the team size, then
        // consumed from the front, and pIndex takes the removed entry.
        if (pOrder.Count <= 0)
        {
            pOrder.AddRange(Utility.Range(0, team.Count));
        }
        pIndex = pOrder[0];
        pOrder.RemoveAt(0);
        RenewTargets(team);
    }

    /// <summary>
    /// Mirror of PlayerEndTurn for the enemy side: it fills eOrder and eIndex and hands the turn
    /// back to the player.
    /// </summary>
    public void EnemyEndTurn()
    {
        isPlayerTurn = true;
        List<Pet> team = new List<Pet>(core.GetEnemyTeam());
        if (eOrder.Count <= 0)
        {
            eOrder.AddRange(Utility.Range(0, team.Count));
        }
        eIndex = eOrder[0];
        eOrder.RemoveAt(0);
        RenewTargets(team);
    }

    /// <summary>
    /// Every pet gets own-side order 0 to 3 and an enemy-side order rotated by its position in the
    /// list. For example, the first pet gets 0, 1, 2, 3 and the third pet gets 2, 3, 0, 1.
    /// </summary>
    private void RenewTargets(List<Pet> team)
    {
        int[] my = new int[] { 0, 1, 2, 3 };
        int count = 0;
        foreach (Pet pet in team)
        {
            pet.mySide.Clear();
            pet.mySide.AddRange(my);
            pet.enSide.Clear();
            for (int i = count; i < 4; i++)
            {
                pet.enSide.Add(i);
            }
            for (int i = 0; i < count; i++)
            {
                pet.enSide.Add(i);
            }

            count++;
        }
    }
}
