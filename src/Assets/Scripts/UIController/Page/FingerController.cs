using UnityEngine;

// The pointing finger of the tutorial layer.
public class FingerController : MonoBehaviour
{
}
