/*
 * Loads a pet prefab from its asset bundle in a coroutine, places it inside the container widget
 * and sets its Spine skeleton to idle. After loading, Spine events play sounds and return the pet
 * to Idle, and clicks on the container play the animations listed in EAnimationKey. Callers set
 * OnLoadedCallback before LoadAnimation to learn when the instance is ready; if the bundle cannot
 * be loaded, nothing is created and the callback never fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spine;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class PetAnimationBox : MonoBehaviour 
{    
    public const string CONTAINER_PREFAB_PATH = "Prefabs/Common/AnimationContainer";
    private const int PET_ANIMATION_WIDGET_SIZE = 150;
    private const string CONTAINER_NAME = "petAniContainer";

    public delegate void OnAnimaitonLoadedDelegate(GameObject value);
    public OnAnimaitonLoadedDelegate OnLoadedCallback;

    [SerializeField]
    protected UIWidget container;
    
    public Pet PetSpine;
    /// <summary>
    /// Animation to play on the next accepted click; its enum name is passed to Spine as the
    /// animation name.
    /// </summary>
    public EAnimationKey _currentKey;
    
    public enum EAnimationKey
    {
        Attack,
        MAX,
    }


    public void LoadAnimation(string petID, bool activateOnComplete)
    {        
        StartCoroutine(createPetPanelInBackground(petID, activateOnComplete));
    }

    /// <summary>
    /// The default starLevel of -1 leaves the skin name without a suffix; LoadAnimation always uses
    /// that default.
    /// </summary>
    protected virtual IEnumerator createPetPanelInBackground(string petID, bool activateOnComplete, int starLevel = -1)
    {
        string prefabName = petID;
        var assetBundle = AssetsManager.LoadPetBundleWithSkeletonId(prefabName);
        if (assetBundle != null)
        {
            // Asset names are lower-cased, so petID "Cat" loads "petcat.prefab".
            var path = "pet" + prefabName.ToLower() + ".prefab";
            var request = assetBundle.LoadAssetAsync(path, typeof(GameObject));
            yield return request;

            var obj = (GameObject)Instantiate(request.asset);
            // Parenting under the container and then resetting local position and scale puts the
            // pet at the widget's origin at its natural size.
            obj.transform.parent = container.gameObject.transform;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = new Vector3(1, 1, 1);
            obj.SetActive(true);

            var panel = obj.AddComponent<PetPanel>();
            panel._petObject = obj.transform.FindChild("PetBody").gameObject;

            var pet = panel._petObject.AddComponent<Pet>();
            pet.gameObject.SetActive(false);

            panel._petObject.SetActive(true);
            var skeletonTrans = panel._petObject.transform.FindChild("SkeletonAnimation");

            if (skeletonTrans != null)
            {
                var sAnimation = skeletonTrans.GetComponent<SkeletonAnimation>();
                // With petID "Cat" the skin is "PetCat", or "PetCat_3" when starLevel is 3.
                sAnimation.Skeleton.SetSkin("Pet" + prefabName + (starLevel == -1 ? string.Empty : "_" + starLevel.ToString()));
                pet.SkeletonAnim = sAnimation;

                // Queues a looping Idle on track 0, so the pet idles until it is clicked.
                sAnimation.state.AddAnimation(0, "Idle", true, 0);
                sAnimation.gameObject.GetComponent<MeshRenderer>().sortingOrder = 5;
                
                PetSpine = pet;
                PetSpine.IsPreviewMode = true;

                PetSpine.SkeletonAnim.state.Event += Event;

                // For a "Null" pet the container's click handlers are removed, so tapping it
                // starts no animation.
                if (petID.Equals("Null"))
                {
                    var trigger = container.GetComponent<UIEventTrigger>();
                    trigger.onClick.Clear();
                }
                           
            }

            panel.setIsPlayer(true);                       

            // Hides this box rather than the pet when the caller wants it inactive; the callback
            // below still runs.
            if (activateOnComplete == false)
            {
                gameObject.SetActive(false);
            }
            
            if (OnLoadedCallback != null)
            {
                OnLoadedCallback(gameObject);
            }
        }
    }


    /// <summary>
    /// Branches are checked in order: names containing Walk or Idle are ignored, "PlaySound" plays
    /// the sound named in the event's string payload, and end events put a looping Idle back on
    /// track 0.
    /// </summary>
    void Event(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        var _currentAnimation = e.Data.Name;

        if (_currentAnimation.Contains("Walk") || _currentAnimation.Contains("Idle"))
        {
        }
        else if (_currentAnimation == "PlaySound")
        {
            SoundManger.PlaySound(e.String);
        }
        else if (PetAnimationEvent.IsEndEvent(_currentAnimation))
        {
            PetSpine.SkeletonAnim.state.SetAnimation(0, "Idle", true);
        }         
    }

    public void OnAniContainerClicked()
    {
        // Clicks during any other animation are ignored. Because Attack is the only value before
        // MAX, each accepted click plays Attack once and the key wraps back to Attack.
        if (PetSpine.SkeletonAnim.AnimationName.Equals("Idle"))
        {
            PetSpine.SkeletonAnim.state.SetAnimation(0, _currentKey.ToString(), false);
            _currentKey++;
            if (_currentKey == EAnimationKey.MAX)
            {
                _currentKey = EAnimationKey.Attack;
            }
        }
    }

}
