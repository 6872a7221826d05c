/*
 * didAppear sets the title and at once searches with whatever the name box holds. OnSearch
 * rebuilds the grid from each answer. OnCreate first fetches the allowed icons and opens the
 * picker; only when an icon is picked does it close the picker and send the name with that icon.
 * The reply then becomes the player's guild and member data before the guild tab is reopened.
 */
using System.Collections;
using SimpleJSON;
using UnityEngine;

// The guild tab of a player in no guild (MainSceneController.prefabCreateGuild): guilds found by name to ask to join, and founding one with a chosen icon.
public class CreateGuildPage : PageControllerBase
{
	public UIGrid guildGrid;
	public GameObject guildCellPrefab;
	public UIInput nameInput;
	public GameObject iconPopupPrefab;

	public override void pageSignature()
	{
		signature = PageSignature.GuildPageCotorller;
	}

	public override void didAppear()
	{
		Title = Localization.Get("guild");
		OnSearch();
	}

	public void OnSearch()
	{
		APIRequest.APICall(APIPath.FindGuilds, NetworkHandler.HTTP_METHOD_POST, new Hashtable { { "guild_name", nameInput.value } }, node =>
		{
			// Old cells are removed before adding, so results never pile up across searches.
			guildGrid.RemoveAllChild();
			foreach (JSONNode guild in node["guild_list"].AsArray)
				NGUITools.AddChild(guildGrid.gameObject, guildCellPrefab).GetComponent<GuildCell>().ImportGuildData(GuildDataManager.Manager.ImportGuildData(guild));
			guildGrid.Reposition();
		});
	}

	public void OnCreate()
	{
		APIRequest.APICall(APIPath.PreCreateGuild, NetworkHandler.HTTP_METHOD_GET, null, node =>
		{
			GuildIconSeletionPopupPage popup = CommonMethod.ShowPopUpPage(iconPopupPrefab).GetComponent<GuildIconSeletionPopupPage>();
			popup.IconIds = node["icon_list"];
			popup.OnSelectedIconId = iconId =>
			{
				popup.OnClose();
				APIRequest.APICall(APIPath.CreateGuild, NetworkHandler.HTTP_METHOD_POST, new Hashtable { { "guild_name", nameInput.value }, { "icon_id", iconId } }, created =>
				{
					PlayerData me = MainGameController.RunningGame.playerInfo;
					// The guild must be set on the player before reopening the tab, which would
					// otherwise still show this page.
					me.guildData = GuildDataManager.Manager.ImportGuildData(created["guild"]);
					me.AssignGuildMemberData(created["guild_info"]);
					MainSceneController.Instance.OnClick_PageGuild(true);
				});
			};
		});
	}
}
