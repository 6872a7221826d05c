/*
 * Destroys its own GameObject after ShowIconDelay seconds. Awake sets a 0.2 s delay, and each
 * later assignment restarts the countdown from zero.
 */
using System.Collections;
using UnityEngine;

public class TouchBlockMask : MonoBehaviour
{
    private float _delayTime;
    public float ShowIconDelay
    {
        get
        {
            return _delayTime;
        }
        set
        {
            _delayTime = value;
            if (_couroutine != null)
                StopCoroutine(_couroutine);
            _couroutine = displayIconAfterDelay();
            StartCoroutine(_couroutine);

        }
    }

    private IEnumerator _couroutine;

    void Awake()
    {
        ShowIconDelay = 0.2f;
    }

    void OnDisable()
    {
        // Disabling the component stops the pending destroy.
        StopCoroutine(_couroutine);
    }

    private IEnumerator displayIconAfterDelay()
    {
        yield return new WaitForSeconds(ShowIconDelay);

        Destroy(gameObject);
    }
}
