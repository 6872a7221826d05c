using UnityEngine;

// A bottom-bar or menu button: the page it opens and the menu page it stands for.
public class MenuButton : MonoBehaviour
{
    public GameObject connectPagePrefab;
    public MenuPageEnum pageFlag;
    public UILabel lb_btnText;

    public void setEnable(bool enable)
    {
        UIButton button = GetComponent<UIButton>();
        if (button != null) button.isEnabled = enable;
    }
}
