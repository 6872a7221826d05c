/*
 * Moves a dot along the points in group.listOn. step counts points passed and grows by flySpeed
 * per second. Once the dot reaches the last point, it hands itself to group.PoolFly.
 */
using UnityEngine;

/// <summary>
/// 飛行點
/// </summary>
public class PathFlyDot : MonoBehaviour
{
    /// <summary>
    /// 種類
    /// </summary>
    public GroupDots group;

    /// <summary>
    /// 進度
    /// </summary>
    public float step;

    /// <summary>
    /// 設定到起點
    /// </summary>
    internal void SetToBegin()
    {
        step = 0;
        if (group.listOn.Count > 0)
        {
            transform.localPosition = group.listOn[0].transform.localPosition;
        }
        GetComponent<UISprite>().color = group.flyColor;
    }

    /// <summary>
    /// 更新
    /// </summary>
    void Update()
    {
        step += Time.deltaTime * group.flySpeed;
        bool fly_end = false;
        if (group.listOn.Count >= 2)
        {
            int i = Mathf.FloorToInt(step);
            // The integer part picks the segment and the fraction the position within it; step
            // 1.25 places the dot a quarter of the way from point 1 to point 2.
            float p = step % 1;
            // Index Count - 1 is the final point, so reaching it ends the flight; fewer than two
            // points end it at once.
            if (i >= group.listOn.Count - 1)
            {
                fly_end = true;
            }
            else
            {
                Vector3 v3,v4;
                v3 = group.listOn[i].transform.localPosition;
                v4 = group.listOn[i + 1].transform.localPosition;
                transform.localPosition = Vector3.Lerp(v3, v4, p);
            }
        }
        else
        {
            fly_end = true;
        }

        if (fly_end)
        {
            group.PoolFly(this);
        }
    }
}
