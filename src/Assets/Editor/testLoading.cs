using UnityEngine;

public class testLoading:MonoBehaviour {
	
	public float smallLoadingDelay = 2f;		// start small loading animation experiment


	void Start () {
		
	}
	
	void Update () {
		
	}
}
