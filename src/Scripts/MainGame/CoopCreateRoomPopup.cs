/*
 * Popup for choosing how to create a co-op room: open to all, limited to a rank range around the
 * player's level, or private with a password. Setup stores the create callback and resets both
 * flags. Each create path sets its flag or password first, then runs the callback and closes the
 * popup, so those values are already set when the callback runs.
 */
using UnityEngine;
using GameEngine_Battle.Mechanism.BattleSystem;

public class CoopCreateRoomPopup : PopupPageContainer {

    public delegate void ConfirmDelegate(TeamateData data);

	private OnCloseDelegate cancelCallBack;

	private PlayerData player;		//主人物件
	public UIWidget cerateByAllPlayer;
	public bool withPassword = false;
	public PopupPassword popPass;

	[SerializeField]
	private PetIconController_v2 petIcon;

    public bool shouldRankNear = false;
	[SerializeField]
	private UILabel rankRangeLabel;

	public void Setup(System.Action createRoom, OnCloseDelegate cancelCallBack = null) {


        player = MainGameController.RunningGame.playerInfo;
		

        if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.Stage3EliteBattle)
        {
            MainGameController.RunningGame.pageManager.TutorialControl.ShowFingerOnTarget(cerateByAllPlayer, TutorialManager.TutorialMode.Forcibly);
        }
        if (cancelCallBack != null)
        {
            // The callback is added to the close delegate rather than replacing it, so each Setup
            // call with a callback registers it once more.
            this.onCloseDelegate += cancelCallBack;
        }

        shouldRankNear = false;
        withPassword = false;

        this.createRoom = createRoom;

		int rankRange = Config.coopRoomRankNear;
		// Lower bound is clamped to 1: with a near range of 5 and level 3 the label reads Rank
		// 1-8.
		int rankMin = Mathf.Max (player.Level - rankRange, 1);
		int rankMax = player.Level + rankRange;
		rankRangeLabel.text = string.Format("Rank {0}-{1}", rankMin, rankMax);
    }

	public void CreatePrivateRoom()
	{
        pageBoard.gameObject.SetActive(false);
		popPass.gameObject.SetActive (true);
		// Reuses a saved password when Load succeeds, otherwise generates a random one.
		if (!popPass.Load())
			popPass.RandomPassword ();
		withPassword = true;
	}

    System.Action createRoom;
    public void CreateRoomForRankRange()
    {
        
        shouldRankNear = true;
        CreateRoom();
    }

    public void CreateRoom()
    {
        // createRoom is set only by Setup, so Setup must run before any create path.
        createRoom();
        OnClose();
    }

    internal string password = string.Empty;//密碼
    public void OnClick_CreateRoomWithPassword()
    {
        password = popPass.password;
        popPass.Save();
        CreateRoom();
    }
}
