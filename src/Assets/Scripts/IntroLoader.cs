/*
 * Plays the intro from an asset bundle or goes straight to the user guide scene. Start skips the
 * intro when Config.tourSkipIntroIfBattled is set and the stored tutorial stage count is above 0.
 * Otherwise it loads Intro.prefab under place and wires the animation's End event to Skip. Skip
 * hands off to IntroScene.OnSkip when an intro exists, or else shows the loading screen and
 * switches scenes itself.
 */
using UnityEngine;
using System.Collections;

public class IntroLoader : MonoBehaviour
{
    public Transform place;
    public AssetBundle bundle;
    public IntroScene intro;
    public Shader spineShader;
    public GameObject black;

    // Use this for initialization
    IEnumerator Start()
    {
        bool shouldSkip = false;

        if (Config.tourSkipIntroIfBattled && Config.CurrentUserData[ConfigKey.kTutorialStoryStage] != null) {
            // The stored value must be a numeric string, or int.Parse throws.
            var finishedBattleCount = int.Parse(Config.CurrentUserData[ConfigKey.kTutorialStoryStage] as string);

            shouldSkip = (finishedBattleCount > 0);
        }

        var eof = new WaitForEndOfFrame();

        if (!shouldSkip) {
        
            SceneLoading.Close();
            yield return eof;
        }

        Resources.UnloadUnusedAssets();
        yield return eof;

        if (!shouldSkip) {

            // Load intro
            var path = Config.PersistentAssetsDirectory + "/intro.unity3d";
            bundle = AssetsManager.LoadBundle(path);

            if (bundle != null)
            {
                yield return new WaitForSeconds(1.0f);

                var prefab = bundle.LoadAsset<GameObject>("Intro.prefab");

                if (prefab != null)
                {
                    var go = Instantiate(prefab) as GameObject;
                    // The transform is reset after parenting so the intro sits exactly at place.
                    go.transform.parent = place;
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localRotation = Quaternion.identity;
                    go.transform.localScale = Vector3.one;

                    intro = go.GetComponent<IntroScene>();

                    yield return eof;

                    Utility.ResetSpineShader(go);

                    intro._skelAnimation.state.End += (state, trackIndex) =>
                    {
                        Skip();
                    };
                }
            }

            yield return new WaitForEndOfFrame();
            black.SetActive(false);
        }

        // Reached when skipping or when the bundle or prefab failed to load, so the scene still
        // advances.
        if (intro == null)
        {
            Skip();
        }
    }

    public void Skip()
    {
        if (intro != null)
        {
            intro.OnSkip();
        }
        else
        {
            SceneLoading.Show();
            MainGameController.RunningGame.SwitchToLevelAsyncly(GameSceneLevel.MainGame_UserGuideScene);
        }
    }
}
