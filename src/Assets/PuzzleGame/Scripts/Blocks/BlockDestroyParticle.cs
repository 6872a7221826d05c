/*
 * Bursts 20 dots outward from a block in its particle color, each flying a random direction and
 * distance while fading to transparent. Update then waits until every dot reports _die, destroys
 * them all and destroys itself. If generate was never called, or was given a null block, the list
 * is empty and the object destroys itself on its first Update.
 */
using UnityEngine;
using System.Collections.Generic;


public class BlockDestroyParticle : MonoBehaviour {

	public GameObject _imgPrefab;
	private List<ParticleDot> _particles = new List<ParticleDot>();

	public void generate (Block _b)
	{
		if (_b) {
			base.transform.localPosition = new Vector3 (_b.transform.localPosition.x, _b.transform.localPosition.y, 0);
			base.transform.localScale = new Vector3 (1, 1, 1);
			Color c = _b._particleColor;
			for (int i=0;i<20;i++) {
				GameObject part = Instantiate(_imgPrefab) as GameObject;
				part.transform.parent = base.transform.parent;
				part.transform.localPosition = base.transform.localPosition;
				part.transform.localScale = new Vector3(1,1);

				// The integer range 0–613, divided by 100, gives an angle from 0 to 6.13 radians,
				// nearly a full circle. The distance is 30–59 units.
				float theta = Random.Range(0,614)/100f;
				float dist = Random.Range(30,60);
				float x = Mathf.Sin(theta)*dist;
				float y = Mathf.Cos(theta)*dist;
				float scale = Random.Range(0,30);

				ParticleDot pd = part.GetComponent<ParticleDot>();

				pd._moveTo = new Vector2(x + base.transform.localPosition.x,y + base.transform.localPosition.y);
				pd._colorTo = new Color(c.r,c.g,c.b,0);
				pd._scaleTo = new Vector2(scale,scale);
				pd.setColor(new Color(c.r,c.g,c.b,1f));
				pd.play();

				_particles.Add(pd);
			}
		}
	}
	void Update ()
	{
		foreach (ParticleDot p in _particles) {
			if(!p._die) {
				return;
			}
		}
		foreach (ParticleDot p in _particles) {
			Destroy(p.gameObject);
		}

		Destroy(gameObject);
	}
}
