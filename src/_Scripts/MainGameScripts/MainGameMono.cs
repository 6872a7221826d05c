using UnityEngine;

// Does MainGameController's scene switch: loads the scene named by the level; it goes with the scene it leaves.
public class MainGameMono : MonoBehaviour
{
	public void SwitchToLevelAsyncly(GameSceneLevel level)
	{
		Application.LoadLevelAsync(level.ToString());
	}
}
