using UnityEngine;

// The battle scene's shared prefabs (guide finger and tap, block destroy and attack effects, the game explanation) and the
// object that keeps their pools, from the scene's Prefabs object.
public class Prefabs : MonoBehaviour
{
	static Prefabs instance;
	public GameObject _guideFinger, _guideTap, _blockDestroy, _attackParticle, _gameExplain;

	public static new GameObject gameObject { get { return ((Component)instance).gameObject; } }
	public static GameObject guideFinger { get { return instance._guideFinger; } }
	public static GameObject guideTap { get { return instance._guideTap; } }
	public static GameObject blockDestroy { get { return instance._blockDestroy; } }
	public static GameObject attackParticle { get { return instance._attackParticle; } }
	public static GameObject gameExplain { get { return instance._gameExplain; } }

	void Awake()
	{
		instance = this;
	}
}
