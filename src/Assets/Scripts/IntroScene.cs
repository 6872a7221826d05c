/*
 * Runs the intro animation. It keeps the screen awake and plays sounds named by Spine PlaySound
 * events. OnSkip hides the skeleton, disables its AudioSource and switches to the user guide scene
 * after 0.1 s.
 */
using UnityEngine;
using System.Collections;

public class IntroScene : MonoBehaviour
{
    public GameObject _loadingCover;
    public SkeletonAnimation _skelAnimation;
    public MeshRenderer renderer;

    // Use this for initialization
    void Start()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        if (Utility.isIpadOrTablet())
        {
            // A UI Root object must exist; on tablets it is switched to fit height instead of
            // width.
            var root = GameObject.Find("UI Root");  // 由GameEngine_Lobby_2動態生成
            UIRoot uiroot = root.GetComponent<UIRoot>();
            uiroot.fitWidth = false;
            uiroot.fitHeight = true;
        }

        if (_skelAnimation != null)
        {
            _skelAnimation.state.Event += Event;
        }
    }

    IEnumerator changeSceneAfterDelay(float delay)
    {
        SceneLoading.Show();
        yield return new WaitForSeconds(delay);
        MainGameController.RunningGame.SwitchToLevelAsyncly(GameSceneLevel.MainGame_UserGuideScene);
    }

    void Event(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        string name = e.Data.Name;

        if (name == "PlaySound")
        {
            SoundManger.PlaySound(e.String);
        }
    }

    public void OnSkip()
    {
        _skelAnimation.gameObject.SetActive(false);
        // Requires an AudioSource on this object.
        gameObject.GetComponent<AudioSource>().enabled = false;
        StartCoroutine(changeSceneAfterDelay(0.1f));
    }
}
