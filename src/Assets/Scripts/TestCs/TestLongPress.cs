using UnityEngine;

public class RewardItem : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

public class TestLongPress : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Long-press handler used for testing; logs the pressed object's name.
	/// </summary>
	public void testLongPress(GameObject sender)
	{
		Utility.Trace (sender.name + " long Pressed!!!!!!");
	}
}
