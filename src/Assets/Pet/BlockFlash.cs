/*
 * Drives a one-shot flash on a UITexture's material. Flash activates the object, and on each
 * render Set writes the elapsed fraction of duration to the shader float "_t". The object is
 * hidden again on the render after that fraction reaches 1.
 */
using UnityEngine;

[RequireComponent(typeof(UITexture))]
public class BlockFlash : MonoBehaviour
{
    UITexture s;
    public bool isFlash;
    public bool stamp;
    public float start;
    public float percent;
    public float duration = 0.25f;


    void Awake()
    {
        s = GetComponent<UITexture>();
        if (s.material == null)
        {
            // With no material the component disables itself, and Set is never subscribed.
            this.enabled = false;
            return;
        }
        s.onRender += Set;
    }

    [ContextMenu("Flash")]
    public void Flash()
    {
        isFlash = true;
        stamp = false;
        percent = 0;
        gameObject.SetActive(true);
    }

    void Set(Material mat)
    {
        if (isFlash)
        {
            if (stamp == false)
            {
                start = Time.time;
                stamp = true;
            }
            // Example: a duration of 0.25 with 0.1 s elapsed gives 0.4; the flash stays on until
            // this value reaches 1.
            percent =  Mathf.Clamp01((Time.time - start) / duration);
            isFlash = percent.CompareTo(0) >= 0 && percent.CompareTo(1) < 0;
        }
        else
        {
            FlashEnd();
            percent = 0;
        }
        mat.SetFloat("_t", percent);
    }

    void FlashEnd()
    {
        isFlash = false;
        gameObject.SetActive(false);
    }
}
