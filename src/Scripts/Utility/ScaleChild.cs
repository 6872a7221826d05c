/*
 * Scales each grid child by its horizontal distance from the panel's origin, running only when
 * ReScaleChild is called on an object that has a UIPanel.
 */
using UnityEngine;

public class ScaleChild : MonoBehaviour
{
	public  UIGrid	m_Grid;
	public  float	m_MaxScale = 1f;
	public 	float	m_MinScale = 0.7f;

	public void ReScaleChild()
	{
		UIPanel panel = this.GetComponent<UIPanel>();
		if(panel != null)
		{
			float xPos = this.gameObject.transform.localPosition.x;
			float width = m_Grid.cellWidth;
			float diffScale = m_MaxScale - m_MinScale;
			foreach(Transform tChild in m_Grid.GetChildList()) {
				float diffPos = Mathf.Abs(xPos + tChild.localPosition.x);
				// A child one cell width or more away gets m_MinScale. With max 1, min 0.7, cell
				// width 200 and the panel at x -300, a child at x 400 is 100 away, so scalePos is
				// 0.5 and the scale is 0.85.
				float scalePos = 1f - Mathf.Min(diffPos, width)/width;
				float scale = m_MinScale + diffScale*scalePos;
				tChild.localScale = new Vector3(scale, scale);
			}
		}
	}

}
