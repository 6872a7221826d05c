/*
 * Holds the prefab references that battle modes use for block effects, attack particles, drops and
 * guide popups.
 */
using UnityEngine;

public class BattlePrefabs : MonoBehaviour
{
    [Header("- Prefabs -")]
    public GameObject blockDestroy;
    public GameObject attackParticle;
    public GameObject coins;
    public GameObject chest;

    [Header("- Prefabs (Guide Use) -")]
    public GameObject guideFinger;
    public GameObject guideTap;
    public GameObject gameExplain;
}
