/*
 * Centers an orthographic camera near a pet and animates its orthographicSize. ZoomTo starts a
 * coroutine that eases zoom along curve over duration. Update acts only when zoom differs from the
 * last applied value; it then repositions the camera from the pet and sets the size.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 鏡頭鎖定寵物
/// </summary>
[RequireComponent(typeof(Camera))]
public class ZoomToPet : MonoBehaviour
{
	/// <summary>
	/// 自訂義的相機
	/// </summary>
	public Camera cam;

	/// <summary>
	/// 鎖定對象
	/// </summary>
	public Pet pet;

	/// <summary>
	/// 動畫曲線
	/// </summary>
	public AnimationCurve curve;

	/// <summary>
	/// 鏡頭偏移
	/// </summary>
	public Vector3 offset = new Vector3(0, -100, 0);

	/// <summary>
	/// 縮放比
	/// </summary>
	[Range(0.33f, 1)]
	public float zoom = 1f;

    /// <summary>
    /// 上次比例
    /// </summary>
    float last = 1f;

    /// <summary>
    /// 動畫時間
    /// </summary>
    public float duration = 0.3f;

	/// <summary>
	/// 開始
	/// </summary>
	void Start()
	{
		if (cam == null)
		{
			cam = GetComponent<Camera>();
		}
	}

	/// <summary>
	/// 更新
	/// </summary>
	void Update ()
	{
		if (pet != null)
		{
            if (zoom.CompareTo(last) != 0)
            {
                last = zoom;
                // k maps zoom 1 to 0 and zoom 0.33 to about 1. At zoom 1 the camera therefore sits
                // at its parent's origin, and the offset position takes effect as the view
                // tightens.
                float k = (1 - zoom) / 0.67f;
                // The pet's world position is copied first, then read back in the camera's local
                // space before scaling.
                cam.transform.position = pet.transform.position;
                float x = cam.transform.localPosition.x;
                float y = cam.transform.localPosition.y;
                x = (x + offset.x) * k;
                y = (y + offset.y) * k;
                cam.transform.localPosition = new Vector3(x, y, 0);
                cam.orthographicSize = zoom;
            }
		}
	}

	[ContextMenu("Zoom In")]
	public void ZoomIn()
	{
		if (pet != null)
		{
			ZoomTo(pet, 0.333f);
		}
	}

	[ContextMenu("Zoom Out")]
	public void ZoomOut()
	{
        if (pet != null)
        {
            ZoomTo(pet, 1f);
        }
	}

	/// <summary>
	/// 鎖定寵物並縮放
	/// </summary>
	/// <param name="pet"></param>
	/// <param name="zoom"></param>
	public void ZoomTo(Pet pet, float zoom)
	{
        // Only one zoom animation runs at a time; a new call starts from whatever zoom value the
        // previous one reached.
        StopAllCoroutines();
        this.pet = pet;
        StartCoroutine(Zooming(this.zoom, zoom, duration));
	}

	/// <summary>
	/// 縮放
	/// </summary>
	/// <param name="from"></param>
	/// <param name="to"></param>
	/// <returns></returns>
	public IEnumerator Zooming(float from, float to, float dur, float pass = 0)
    {
        var eof = new WaitForEndOfFrame();
        float s = Time.time;
        float e = s + dur;
        float p = 0;
        zoom = from;
        while (Time.time.CompareTo(e) < 0)
        {
            // The linear time fraction is remapped through curve. Example: with dur 0.3, 0.15 s in
            // gives curve(0.5).
            p = Mathf.InverseLerp(s, e, Time.time);
            p = curve.Evaluate(p);
            zoom = Mathf.Lerp(from, to, p);
            yield return eof;
        }
        // Snaps to the target because the loop ends on the first frame at or past e; with dur 0
        // the loop runs no iteration at all.
        zoom = to;
    }

}
