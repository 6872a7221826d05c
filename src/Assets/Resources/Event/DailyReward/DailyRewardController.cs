/*
 * Drives one day's cell in the daily sign-in grid. It shows a reward icon and a day number, and
 * toggles overlay widgets to mark the cell as plain, missed, owned or ready to claim. The owning
 * popup calls importRewardData right after instantiating the cell, so the stored mode is already
 * set when Start applies it. Later, the popup starts the coroutine playGetReward from outside; it
 * runs a short pop animation and switches the mode at its midpoint.
 */
using UnityEngine;
using System.Collections;

public class DailyRewardController : MonoBehaviour {
    /// <summary>
    /// The popup casts a digit from the sign-in count string directly to this enum, so '0' becomes
    /// missed and '1' becomes owned. The negative values are set by the popup's own logic rather
    /// than by that string.
    /// </summary>
    public enum CellMode{
        normal = -2,
        toGet = -1,
        missed = 0,
        owned = 1,
    }
    protected CellMode mode = CellMode.normal;
    public CellMode Mode { get { return mode; } }

    [SerializeField]
    private RewardIconController rewardIcon;
    [SerializeField]
    private UILabel lb_day;
    [SerializeField]
    private UILabel lb_finalReward;
    [SerializeField]
    private UIWidget alreadyOwnedContrainer;
    [SerializeField]
    private UIWidget currentRewardController;
    [SerializeField]
    private UISprite backgroundImage;
    [SerializeField]
    private UISprite rewardDayBase;

    protected RewardData rewardData;
    protected SignInEventData.SignInType signType;

    private float startAnimationDelay;

    public UIDragScrollView uIDragScrollView;


	// Use this for initialization
	void Start () {
        // A cell that opens ready to claim plays the pop first and only shows its claim overlay at
        // the animation midpoint. The 0.5 s is added to the per-cell stagger passed in through
        // importRewardData, so the second claimable cell waits 0.5 + 0.2 = 0.7 s.
        if(mode==CellMode.toGet){
            StartCoroutine(playGetReward(mode, true, 0.5f+ startAnimationDelay));
            
        }else{
            changeMode(mode, false);
        }
	}
	
	// Update is called once per frame
	void Update () {
	
	}


	/// <summary>
	/// Stores the data and mode only; Start applies the visuals later, so this has to be called
	/// before the cell's first frame.
	/// </summary>
	public void importRewardData(RewardData rewardData, int day, string finalRewardDescription, bool isFinalReward = false, CellMode mode = CellMode.normal, 
        float startAnimationDelay = 0){

        this.rewardData = rewardData;
        rewardIcon.SetupRewardData(rewardData);
        rewardIcon.setDepth(5);

        this.startAnimationDelay = startAnimationDelay;

        lb_day.text = day.ToString();
        lb_finalReward.text = finalRewardDescription;
        this.mode = mode;

        if(isFinalReward){
            lb_finalReward.gameObject.SetActive(false);
        }
        else{
            lb_finalReward.gameObject.SetActive(false);
        }
	}

    /// <summary>
    /// normal and missed both hide the owned and claim overlays, owned shows only the owned
    /// overlay, and toGet shows only the claim overlay. The field is updated first so Mode reports
    /// the new state.
    /// </summary>
    public void changeMode(CellMode targetMode, bool withAnimation=false, float animationDelay=0){
        mode = targetMode;
        switch(mode){
            case CellMode.normal:
            case CellMode.missed:
                alreadyOwnedContrainer.gameObject.SetActive(false);
                currentRewardController.gameObject.SetActive(false);
                break;
            case CellMode.owned:
                alreadyOwnedContrainer.gameObject.SetActive(true);
                currentRewardController.gameObject.SetActive(false);
                break;
            case CellMode.toGet:
                alreadyOwnedContrainer.gameObject.SetActive(false);
                currentRewardController.gameObject.SetActive(true);
                break;
        }
    }

    protected void resetAnimation(){

    }

    /// <summary>
    /// Scales the cell to 1.2 over 0.1 s, down to 0.9 over 0.05 s, swaps to the target mode with
    /// the seal sound, then returns to 1 over 0.05 s, so the pop takes 0.2 s after the delay. The
    /// mode parameter shadows the field and is the value changeMode receives.
    /// </summary>
    public IEnumerator playGetReward(CellMode mode, bool withAnimation, float delay = 0){
        yield return new WaitForSeconds(delay);

        if (withAnimation)
        {
            float animationDuration = 0.1f;

            CommonMethod.scaleTo(gameObject, new Vector3(1.2f, 1.2f, 1.2f), animationDuration, 0, UITweener.Style.Once, UITweener.Method.Linear);
            
            yield return new WaitForSeconds(animationDuration);

            animationDuration = 0.05f;
            CommonMethod.scaleTo(gameObject, new Vector3(0.9f, 0.9f, 0.9f), animationDuration, 0, UITweener.Style.Once, UITweener.Method.Linear);

            yield return new WaitForSeconds(animationDuration);

            changeMode(mode,false);
            SoundManger.PlaySound(SoundManger.SoundEffectType.reward_seal);

            animationDuration = 0.05f;
            CommonMethod.scaleTo(gameObject, Vector3.one, animationDuration, 0, UITweener.Style.Once, UITweener.Method.Linear);

            yield return new WaitForSeconds(animationDuration);
        }
        else
        {
            changeMode(mode, false);
        }

    }
}
