/*
 * A scripted first tutorial on the guide battle mode. For each (wave, round, moveRound) step it
 * queues fixed drops, shows chained guide dialogs while play is locked, and limits which board
 * cells can be used. It also requires four-block links on certain moves and picks fixed thunder
 * targets. Each dialog chain ends by showing a finger animation, setting ShowGuideBlocks,
 * refreshing the available blocks and re-enabling play. The public done1 flag is shared between
 * the two methods: AfterBlocksDestroy sets it after its wave 1 dialog, and ShowGuides waits for it
 * before showing the wave 1 second-move prompt.
 */
using UnityEngine;

public sealed class BattleMode_Guide990 : BattleMode_Guide
{
    /// <summary>
    /// Set only inside AfterBlocksDestroy's wave 1, round 1, move 1 dialog callback; until then
    /// ShowGuides skips its second-move prompt.
    /// </summary>
    public bool done1;

    public override int StartBonusBlocks
    {
        get
        {
            return 0;
        }
    }

    public override bool DisablePetIconClick
    {
        get
        {
            return true;
        }
    }

    public override System.Collections.IEnumerator StartBattle()
    {
        yield return StartCoroutine(base.StartBattle());

        // Puts every player pet icon into user-guide mode and hides its skill cooldown object for
        // this tutorial.
        foreach (var pet in core.GetPlayerTeam(false))
        {
            pet.battleIcon.IsUserGuideMode = true;
            pet.battleIcon.BattleSkillCDObj.SetActive(false);
        }
    }

    internal override void FakeBlocks(int wave, int round, int moveRound)
    {
        // Short names for the four colors, used in the drop sequences below.
        const BlockType r = BlockType.COLOR_RED;
        const BlockType b = BlockType.COLOR_BLUE;
        const BlockType g = BlockType.COLOR_GREEN;
        const BlockType y = BlockType.COLOR_YELLOW;

        switch (wave)
        {
            // Wave 0 is queued once from LoadBattle: 35 blocks in five groups of seven, including
            // thunder, bomb and line blocks at fixed places.
            case 0:
                drops.Enqueue(y, y, BlockType.MATCHED_THUNDER1, r, BlockType.MATCHED_BOMB1, BlockType.MATCHED_THUNDER1, r);
                drops.Enqueue(b, BlockType.MATCHED_BOMB1, g, y, g, b, g);
                drops.Enqueue(r, g, b, y, g, g, y);
                drops.Enqueue(b, b, r, g, r, g, BlockType.MATCHED_1LINE);
                drops.Enqueue(y, y, b, y, r, r, y);
                break;

            case 1:
                // In waves 1 and 2 only round 1 has scripted drops, one sequence per move 0 to 2;
                // any other step adds nothing, and NextDrop falls back to NONE once the queue is
                // empty.
                switch (round)
                {
                    case 1:
                        switch (moveRound)
                        {
                            case 0:
                                drops.Enqueue(b, y, g);
                                break;

                            case 1:
                                drops.Enqueue(b, BlockType.MATCHED_BOMB1, b, y);
                                break;

                            case 2:
                                drops.Enqueue(r, b, y, r, g, r, y, y, r);
                                break;
                        }
                        break;
                }
                break;

            case 2:
                switch (round)
                {
                    case 1:
                        switch (moveRound)
                        {
                            case 0:
                                drops.Enqueue(r, g, BlockType.MATCHED_1LINE, b, g, r, b, g, b);
                                break;

                            case 1:
                                drops.Enqueue(y, y, g, r, b, g, b, y, r, b, g);
                                break;

                            case 2:
                                drops.Enqueue(g, r, g, b, r, b, g, y, g, r, r, y, y, y, r, b, g, r, g);
                                break;
                        }
                        break;
                }
                break;
        }
    }

    internal override void ShowGuides(int wave, int round, int moveRound)
    {
        // Each scripted step first turns off play and refreshes the available blocks, so the board
        // cannot be used while its dialogs are open.
        if (wave == 1 && round == 1 && moveRound == 0)
        {
            core._canPlay = false;
            core.displayAvailableBlocks();

            // A four-dialog chain. The tips panel is created under core._panel in the first
            // callback and destroyed in the third, before the last text.
            GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["1.01.1"], GuideDialogPosition.Bottom, delegate
            {
                GameObject gog = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/PuzzleGame/UI/NGUI Pro/TipsPanel_Userguide") as GameObject);
                gog.transform.parent = core._panel.transform;
                gog.transform.localScale = Vector3.one;
                gog.transform.localPosition = Vector3.zero;
                GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["1.01.2"], GuideDialogPosition.Bottom, delegate
                {
                    GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["1.02"], GuideDialogPosition.Bottom, delegate
                    {
                        UnityEngine.Object.Destroy(gog);
                        GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["1.021"], GuideDialogPosition.Bottom, delegate
                        {
                            GuideDialog.DismissGuideText();
                            ShowFinger("Wave1Round1");

                            ShowGuideBlocks = true;
                            core.displayAvailableBlocks();

                            core._canPlay = true;
                        });
                    });
                });
            });
        }
        else if (wave == 1 && round == 1 && moveRound == 1 && done1)
        {
            core._canPlay = false;
            core.displayAvailableBlocks();

            GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["1.04"], GuideDialogPosition.Top, delegate
            {
                GuideDialog.DismissGuideText();
                ShowFinger("Wave1Round2");

                ShowGuideBlocks = true;
                core.displayAvailableBlocks();

                core._canPlay = true;
            });
        }
        else if (wave == 1 && round == 1 && moveRound == 2)
        {
            core._canPlay = false;
            core.displayAvailableBlocks();

            // The shared hole mask is moved to a fixed position for this step's dialogs, and its
            // GameObject is destroyed when the chain ends.
            TipsHoleMask.SharedHoleMask().HolePosition = new Vector2(84, -247);
            GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["1.06.0"], GuideDialogPosition.Top, delegate
            {
                GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["1.06.1"], GuideDialogPosition.Top, delegate
                {
                    GuideDialog.DismissGuideText();
                    UnityEngine.Object.Destroy(TipsHoleMask.SharedHoleMask().gameObject);
                    ShowFinger("Wave1Round3");

                    ShowGuideBlocks = true;
                    core.displayAvailableBlocks();

                    core._canPlay = true;
                });
            });
        }
        else if (wave == 2 && round == 1 && moveRound == 0)
        {
            core._canPlay = false;
            core.displayAvailableBlocks();

            TipsHoleMask.SharedHoleMask().HolePosition = new Vector2(254, -247);
            GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["1.07"], GuideDialogPosition.Top, delegate
            {
                GuideDialog.DismissGuideText();
                UnityEngine.Object.Destroy(TipsHoleMask.SharedHoleMask().gameObject);
                ShowFinger("Wave2Round1");

                ShowGuideBlocks = true;
                core.displayAvailableBlocks();

                core._canPlay = true;
            });
        }
        else if (wave == 2 && round == 1 && moveRound == 1)
        {
            core._canPlay = false;
            core.displayAvailableBlocks();

            TipsHoleMask.SharedHoleMask().HolePosition = new Vector2(172, -468);
            GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["1.09.1"], GuideDialogPosition.Top, delegate
            {
                GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["1.09.2"], GuideDialogPosition.Top, delegate
                {
                    GuideDialog.DismissGuideText();
                    UnityEngine.Object.Destroy(TipsHoleMask.SharedHoleMask().gameObject);

                    ShowFinger("Wave2Round2");

                    ShowGuideBlocks = true;
                    core.displayAvailableBlocks();

                    core._canPlay = true;
                });

            });
        }
        else if (wave == 2 && round == 1 && moveRound == 2)
        {
            core._canPlay = false;
            core.displayAvailableBlocks();

            GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["1.11.1"], GuideDialogPosition.Bottom, delegate
            {
                GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["1.11.2"], GuideDialogPosition.Bottom, delegate
                {
                    GuideDialog.DismissGuideText();
                    ShowFinger("Wave2Round3");

                    ShowGuideBlocks = true;
                    core.displayAvailableBlocks();
                    core._canPlay = true;
                });
            });
        }
        else
        {
            // Steps with no script open the board at once: blocks shown and play enabled.
            ShowGuideBlocks = true;
            core.displayAvailableBlocks();
            core._canPlay = true;
        }
    }

    public override bool BlockAvailable(Block blk)
    {
        var yes = true;
        // The cell limits apply only once a dialog chain has set ShowGuideBlocks; before that
        // every cell passes this check and is left to the base rules.
        if (this.ShowGuideBlocks)
        {
            if (wave == 1 && round == 1 && moveRound == 0)
            {
                // On move 0 of wave 1 only cells (0,1), (1,1) and (2,0) pass. Any other cell
                // returns false whatever the base says.
                yes = false;
                if (blk.x == 0 && blk.y == 1)
                    yes = true;
                if (blk.x == 1 && blk.y == 1)
                    yes = true;
                if (blk.x == 2 && blk.y == 0)
                    yes = true;
            }
            if (wave == 1 && round == 1 && moveRound == 1)
            {
                yes = false;
                if (blk.x == 5 && blk.y == 1)
                    yes = true;
                if (blk.x == 5 && blk.y == 2)
                    yes = true;
                if (blk.x == 4 && blk.y == 2)
                    yes = true;
                if (blk.x == 4 && blk.y == 3)
                    yes = true;
            }
            if (wave == 1 && round == 1 && moveRound == 2)
            {
                yes = false;
                if (blk.x == 4 && blk.y == 1)
                    yes = true;
                if (blk.x == 3 && blk.y == 2)
                    yes = true;
                if (blk.x == 3 && blk.y == 3)
                    yes = true;
            }
            if (wave == 2 && round == 1 && moveRound == 0)
            {
                yes = false;
                if (blk.x == 5 && blk.y == 0)
                    yes = true;
                if (blk.x == 5 && blk.y == 1)
                    yes = true;
                if (blk.x == 6 && blk.y == 1)
                    yes = true;
            }
            if (wave == 2 && round == 1 && moveRound == 1)
            {
                yes = false;
                if (blk.x == 3 && blk.y == 4)
                    yes = true;
                if (blk.x == 4 && blk.y == 3)
                    yes = true;
                if (blk.x == 5 && blk.y == 4)
                    yes = true;
                if (blk.x == 6 && blk.y == 4)
                    yes = true;
            }
            if (wave == 2 && round == 1 && moveRound == 2)
            {
                yes = false;
                if (blk.x == 4 && blk.y == 0)
                    yes = true;
                if (blk.x == 5 && blk.y == 1)
                    yes = true;
                if (blk.x == 6 && blk.y == 1)
                    yes = true;
                if (blk.x == 5 && blk.y == 2)
                    yes = true;
            }
        }
        // Both this step's cell list and the base rules, including the story and dialog checks,
        // must pass.
        return yes && base.BlockAvailable(blk);
    }

    public override bool BeforeBlocksDestroy(System.Collections.Generic.List<Block> blocks)
    {
        // On these three scripted moves the result is blocks.Count == 4, so a chain of 3 or 5
        // gives false. All other steps return true.
        if (this.wave == 1 && this.round == 1 && this.moveRound == 1)
        {
            return blocks.Count == 4;
        }
        if (this.wave == 2 && this.round == 1 && this.moveRound == 1)
        {
            return blocks.Count == 4;
        }
        if (this.wave == 2 && this.round == 1 && this.moveRound == 2)
        {
            return blocks.Count == 4;
        }
        return true;
    }

    public override bool AfterBlocksDestroy()
    {
        // On wave 1, round 1, move 1 this path charges the attack itself and returns false without
        // calling the base, so the base's finger hiding is skipped here.
        if (this.wave == 1 && this.round == 1 && this.moveRound == 1)
        {
            core.chargePlayerPetsAttack();
            // Play stays off while the 1.03 dialog is shown and is turned back on in its callback.
            core._canPlay = false;

            TipsHoleMask.SharedHoleMask().HolePosition = new Vector2(-244, -105);
            GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["1.03"], GuideDialogPosition.Bottom, delegate
            {
                GuideDialog.DismissGuideText();
                UnityEngine.Object.Destroy(TipsHoleMask.SharedHoleMask().gameObject);
                core._canPlay = true;
                // Set inside the callback, so the next move's wave 1 prompt in ShowGuides appears
                // only after this dialog is dismissed.
                done1 = true;
                core.showMoveCountDownAnimation(delegate
                {
                    // The turn counters are lowered and the UI updated only when no moves remain.
                    // The charged-attack finish then runs after a 0.5 argument, with the current
                    // round.
                    if (this.moveRemain <= 0)
                    {
                        core.decreaseTurn();
                        core.descreaseEnemyPetsSkillTurn();
                        core.updateTurnUI();
                    }
                    core.StartCoroutine(core.OnFinishedChargingPlayerPetsAttack(0.5f, (int)this.round));
                });
            });
            return false;
        }
        return base.AfterBlocksDestroy();
    }

    public override System.Collections.Generic.List<Block> DestroyThunder(Block blk)
    {
        // The shared board is read from the core as a GameSystem_LinkMatch, and its _tiles grid is
        // indexed as [x, y] below.
        var sys = core as GameSystem_LinkMatch;
        var tiles = sys._tiles;

        var result = new System.Collections.Generic.List<Block>();

        // On these two thunder moves the targets are four fixed cells, whatever the given block
        // is.
        if (wave == 2 && round == 1 && moveRound == 2)
        {
            result.Add(tiles[4, 4]);
            result.Add(tiles[3, 3]);
            result.Add(tiles[5, 1]);
            result.Add(tiles[2, 0]);
        }
        else if (wave == 2 && round == 1 && moveRound == 3)
        {
            result.Add(tiles[1, 2]);
            result.Add(tiles[3, 3]);
            result.Add(tiles[4, 1]);
            result.Add(tiles[6, 1]);
        }
        // An empty list means no scripted step matched, and the base chooses the thunder targets.
        if (result.Count > 0)
        {
            return result;
        }
        return base.DestroyThunder(blk);
    }
}
