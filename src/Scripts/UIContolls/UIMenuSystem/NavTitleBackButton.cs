/*
 * Holds a title label and a back button assigned in the editor.
 */
using UnityEngine;

public class NavTitleBackButton : MonoBehaviour
{
    public UILabel TitleLabel;
    public UIButton BackButton;
}
