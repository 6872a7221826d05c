/*
 * Declares a popup type that adds nothing to PopupPageContainer's behaviour.
 */
using UnityEngine;

public class AnnouncementPopup : PopupPageContainer
{
   
}
