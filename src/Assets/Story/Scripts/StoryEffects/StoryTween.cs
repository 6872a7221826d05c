using UnityEngine;

// A story effect: from its start (or by PlayBackward) it runs t from 0 to 1 (backward: 1 to 0) over duration seconds after
// delay, calling StartTween when it starts, Lerp each frame and EndTween at the end. target names the story element it rides.
public class StoryTween : MonoBehaviour
{
    public enum Target { MessageBox, Background }

    public Target target;
    public float duration = 0.5f;
    public float delay;

    private float _time;
    private bool _forward;
    private bool _playing;

    private void Start()
    {
        Play(true);
    }

    public virtual void PlayBackward()
    {
        Play(false);
    }

    private void Play(bool forward)
    {
        _forward = forward;
        _time = -delay;
        _playing = true;
        if (delay <= 0f) StartTween(forward);
    }

    protected virtual void StartTween(bool forward)
    {
        Lerp(forward ? 0f : 1f);
    }

    protected virtual void EndTween(bool forward)
    {
    }

    protected virtual void Lerp(float t)
    {
    }

    public virtual void SetMessage(StoryMessage msg)
    {
    }

    public virtual void SetBackground(StoryBackground background)
    {
    }

    // Rides the message box: works on its message.
    public void SetMessageBox(StoryMsgBox box)
    {
        SetMessage(box.GetComponentInChildren<StoryMessage>());
    }

    private void Update()
    {
        if (!_playing) return;
        float before = _time;
        _time += Time.deltaTime;
        if (_time < 0f) return;
        if (before < 0f) StartTween(_forward);
        float p = duration > 0f ? Mathf.Clamp01(_time / duration) : 1f;
        Lerp(_forward ? p : 1f - p);
        if (p < 1f) return;
        _playing = false;
        EndTween(_forward);
    }
}
