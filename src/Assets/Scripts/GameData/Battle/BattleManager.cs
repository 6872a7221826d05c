/*
 * Keeps the one battle being prepared or fought, plus the lobby page and its info to return to
 * afterwards. PrepareBattle must come first: it stores the battle with isStarted false;
 * StartBattle marks it begun; and SetRestorePage later hands the stored page to the running game.
 */
using System.Collections;
using SimpleJSON;

namespace GameEngine_Battle
{
	public static class BattleManager
	{
		static BattleObject current;
		static RestorePageId restoreId = RestorePageId.None;
		static Hashtable restoreInfo;

		public static BattleObject GetCurrentBattle() { return current; }

		public static void PrepareBattle(BattleObject battle, RestorePageId pageId, Hashtable info = null)
		{
			current = battle;
			battle.isStarted = false;
			restoreId = pageId;
			restoreInfo = info;
		}

		public static void StartBattle() { if (current != null) current.isStarted = true; }

		public static JSONNode FindStory(int id)
		{
			JSONNode story = Config.CurrentSetting[ConfigKey.kSysConfig]["story_setting"][id.ToString()];
			return story == null ? null : story;
		}

		// hands the lobby the page to come back to once the battle is over; a retry also hands it the battle to enter again
		internal static void SetRestorePage(bool retry)
		{
			MainGameController game = MainGameController.RunningGame;
			// The page is filled only when none is set yet (either None spelling), so a page
			// chosen elsewhere wins.
			if (game.RestorePageAction.PageId == RestorePageId.None || game.RestorePageAction.PageId == RestorePageId.NONE) game.RestorePageAction.PageId = restoreId;
			// A copy, so the retry keys added below never touch the stored info.
			game.RestorePageAction.Info = restoreInfo == null ? new Hashtable() : new Hashtable(restoreInfo);
			if (retry)
			{
				game.RestorePageAction.Info["battle"] = current;
				game.RestorePageAction.Info["isRetry"] = true;
			}
		}
	}
}
