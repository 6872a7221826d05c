/*
 * Shared constants: a mid-gray block color and an auto-battle loop cap.
 */
using UnityEngine;

public static class ConstValue
{
	public static readonly Color defaultBlockSysColor = new Color(0.5f, 0.5f, 0.5f, 1f);
	public const int autoBattleMachineLoopLimit = 1000;
}
