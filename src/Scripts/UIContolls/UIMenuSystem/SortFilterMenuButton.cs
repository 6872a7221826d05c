using UnityEngine;

// The title bar's sort / filter button: a tap opens its popup page and hands the popup to openSortFilter.
public class SortFilterMenuButton : MenuButton
{
    public delegate void OnClickDelegate(PopupPageContainer popup);

    public OnClickDelegate openSortFilter;
    public UISprite icon;
    public UILabel lb_text;

    private void OnClick()
    {
        if (connectPagePrefab == null) return;
        GameObject popup = CommonMethod.ShowPopUpPage(connectPagePrefab);
        if (openSortFilter != null) openSortFilter(popup.GetComponent<PopupPageContainer>());
    }
}
