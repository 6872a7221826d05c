/*
 * Popup that shows one clickable cell per guild icon in IconIds and reports the chosen icon id
 * through OnSelectedIconId. IconIds must be assigned before Start runs. Each cell's GameObject
 * name carries its icon id, so the click handler reads the id from the name it was given.
 */
using UnityEngine;
using SimpleJSON;

public class GuildIconSeletionPopupPage : PopupPageContainer {
    public delegate void GuildIconSeletionDelegate(string selectedIconId);
    public GuildIconSeletionDelegate OnSelectedIconId;

    [SerializeField]
    private GameObject _iconCellPrefab = null;

    [SerializeField]
    private UIGrid _gridList = null;

    public JSONNode IconIds;

    protected void Start() {
        base.Start();
        // Fixed title text for this popup.
        this.TitleLabel.text = "選擇公會頭像";

        if (IconIds != null) {
            foreach (JSONNode node in IconIds.AsArray) {
                GameObject go = Instantiate(_iconCellPrefab) as GameObject;
                // The name is the channel for the id; IconDidSelect passes go.name straight to the
                // delegate.
                go.name = node["icon_id"].Value;
                go.transform.parent = _gridList.gameObject.transform;
                // Local position and scale are reset after parenting so that the grid's Reposition
                // below controls the layout.
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;

                UI2DSprite sprite = go.GetComponentInChildren<UI2DSprite>();
                if (sprite != null) {
                    sprite.sprite2D = AssetsManager.CreateGuildIconSpriteWithGuildIconId(node["icon_id"].Value);
                }

                UIEventListener listener = go.AddComponent<UIEventListener>();
                listener.onClick += IconDidSelect;
            }
        }
        // Runs even when IconIds is null, which leaves an empty grid.
        _gridList.gameObject.SetActive(true);
        _gridList.Reposition();
    }

    protected void Update() {
        base.Update();
    }

    public void IconDidSelect(GameObject go) {
        Utility.Log("Guild icon id: " + go.name);
        if (OnSelectedIconId != null) {
            OnSelectedIconId(go.name);
        }
    }
}
