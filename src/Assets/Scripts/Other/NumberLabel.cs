using UnityEngine;

// Shows a number on the label of its object; setNumberTo counts up (or down) to the new number, with a sound.
public class NumberLabel : MonoBehaviour
{
    private const float CountDuration = 1f;
    private UILabel _label;
    private float _from, _to, _time = CountDuration;

    private UILabel Label
    {
        get { return _label != null ? _label : (_label = GetComponent<UILabel>()); }
    }

    public void setNumber(int number)
    {
        _from = _to = number;
        _time = CountDuration;
        Label.text = number.ToString();
    }

    public void setNumberTo(int number, SoundManger.SoundEffectType sound)
    {
        _from = Mathf.Lerp(_from, _to, _time / CountDuration);
        _to = number;
        _time = 0f;
        if (sound != SoundManger.SoundEffectType.None) SoundManger.PlaySound(sound);
    }

    private void Update()
    {
        if (_time >= CountDuration) return;
        _time = Mathf.Min(CountDuration, _time + Time.deltaTime);
        Label.text = Mathf.RoundToInt(Mathf.Lerp(_from, _to, _time / CountDuration)).ToString();
    }
}
