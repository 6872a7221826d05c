/*
 * Keeps one scene-root object holding a hidden, atlas-bound UISprite template that emoji labels
 * clone, one clone per emoji.
 */
using UnityEngine;

public class UIEmojiWrapper : MonoBehaviour
{
    private UIAtlas atlas;
    private GameObject emojiPrefab;
    private const string EMOJI_ENGINE_NAME = "[Emoji]Wrapper";

    public static UIEmojiWrapper Instance
    {
        get
        {
            // Looks the object up by name on each access and creates it at the root if absent. The
            // component is added only when missing, so callers share one instance.
            GameObject go = GameObject.Find(EMOJI_ENGINE_NAME);
            if (go == null)
            {
                go = new GameObject(EMOJI_ENGINE_NAME);
                go.transform.parent = null;
                go.transform.Reset();
            }

            return go.AddMissingComponent<UIEmojiWrapper>();
        }
    }


    public void Init(UIAtlas atlas)
    {
        // A null atlas or the atlas already set is ignored, so labels sharing an atlas reuse one
        // template.
        if (atlas != null && atlas != this.atlas)
        {
            this.atlas = atlas;
            this.emojiPrefab = new GameObject();
            this.emojiPrefab.transform.parent = transform;
            this.emojiPrefab.transform.Reset();

            this.emojiPrefab.SetActive(false);

            this.emojiPrefab.name = "emojiPrefab";
            

            UISprite spt = this.emojiPrefab.AddComponent<UISprite>();
            if(spt!=null)
            {
                spt.atlas = atlas;
                spt.pivot = UIWidget.Pivot.BottomLeft;//居左下有可能会更精确
                //此处注意！使用底部配准是为了和UILabel的文本配准
            }
        }
    }

    public GameObject GetEmoji()
    {
        // Returns null until Init has built a template.
        return this.emojiPrefab == null ? null : Instantiate(this.emojiPrefab);
    }
}
