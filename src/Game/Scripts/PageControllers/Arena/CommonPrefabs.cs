using UnityEngine;

// Prefabs that several pages copy, kept on one object of the scene.
public class CommonPrefabs : MonoBehaviour
{
    public static CommonPrefabs Instance;

    public GameObject SerialPetDispalyer;

    private void Awake()
    {
        Instance = this;
    }
}
