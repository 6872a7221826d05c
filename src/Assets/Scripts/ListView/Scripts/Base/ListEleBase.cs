/*
 * Forwards a list element's click to EleClicked inside a coroutine, using the shared
 * Utility.IS_CLICKED flag to drop clicks while any click is being handled. An optional 0.2 second
 * delay runs first, and OnDisable frees the flag if the element is disabled mid-delay.
 */
using System.Collections;
using UnityEngine;



public class ListEleBase : MonoBehaviour
{
    public delegate void EleClickedDelegate(ListEleBase sender);

    public EleClickedDelegate EleClicked;

    public bool dealyOnClick = false;

    /// <summary>
    /// 打开Awake立即调用
    /// </summary>
    void Awake()
    {

    }


    void Start()
    {

    }

    /// <summary>
    /// 背景点击事件
    /// </summary>
   public  void OnElementClicked()
    {
        StartCoroutine(DelayOnElementClicked());
       
    }

    /// <summary>
    /// True only while this element holds the shared flag, so OnDisable never clears another
    /// element's flag.
    /// </summary>
    private bool _ownsClick;

    void OnDisable()
    {
        if (_ownsClick)
        {
            _ownsClick = false;
            Utility.IS_CLICKED = false;
        }
    }

    public IEnumerator DelayOnElementClicked()
    {
        if (Utility.IS_CLICKED)
        {
            yield break;
        }
        Utility.IS_CLICKED = true;
        _ownsClick = true;
        if (dealyOnClick)
            yield return new WaitForSeconds(0.2f);
        // The finally block frees the flag even if a handler throws.
        try
        {
            if (EleClicked != null)
            {
                EleClicked.Invoke(this);
            }
        }
        finally
        {
            _ownsClick = false;
            Utility.IS_CLICKED = false;
        }
    }

    void Update()
    {
    }

}
