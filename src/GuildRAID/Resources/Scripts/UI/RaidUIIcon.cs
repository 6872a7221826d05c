/*
 * Serves as the base for raid UI icons that run a check once per second. Whenever a subclass's
 * Refresh returns false, the whole RaidUI buff display is rebuilt.
 */
using UnityEngine;

public class RaidUIIcon : MonoBehaviour
{
    public RaidUI ui;
    public ImageFromFile tex;
    public UILabel timer;

    private float last = 0;

    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
        float now = Time.time;
        if ((now - last) >= 1f)
        {
            last = now;
            if (!Refresh())
            {
                ui.RefreshBuffs();
            }
        }
    }

    public virtual bool Refresh()
    {
        return true;
    }
}
