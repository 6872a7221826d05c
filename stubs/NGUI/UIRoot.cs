// Stand-in for NGUI's UIRoot: the UI's design size and the height the screen is given in UI units.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public int manualWidth = 640;
    public int manualHeight = 1136;
    public bool fitWidth;
    public bool fitHeight = true;

    // Fitting the width scales the height with the screen's shape; fitting both keeps the whole design size visible.
    public int activeHeight
    {
        get
        {
            float aspect = (float)Screen.width / Screen.height;
            float design = (float)manualWidth / manualHeight;
            if (fitWidth && fitHeight) return aspect < design ? Mathf.RoundToInt(manualWidth / aspect) : manualHeight;
            if (fitWidth) return Mathf.RoundToInt(manualWidth / aspect);
            return manualHeight;
        }
    }
}
