using UnityEngine;

public class PVPSeasonRewardList : PageControllerBase 
{
    #region public methods
    public override void pageSignature()
    {
        base.signature = PageSignature.PVPSeasonRewardList;
    }
    #endregion

    #region Unity functions
    public void Awake()
    {
        base.Awake();

        // The title is set in Awake, before Start, as fixed text rather than a localization key.
        title = "季度獎勵一覽";
    }

    // Use this for initialization
    void Start ()
    {

    }

    // Update is called once per frame
    void Update ()
    {

    }
    #endregion
}
