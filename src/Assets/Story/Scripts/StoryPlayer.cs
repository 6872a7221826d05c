using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

// Plays a story (its "messages"): one message at a time, the speaker's name and the text; a tap shows the next, and after
// the last the player hides and runs what Show or SetAfter gave. With playMusic each message's bg_music plays. The effects
// a message names ("effects": Resources Prefabs/Story/<name>) are ridden by the story's elements they are for (the message
// box, the background) while it shows.
public class StoryPlayer : MonoBehaviour
{
    public static bool isShow;

    public UILabel nameLabel;
    public StoryMessage message;

    private JSONArray _messages;
    private int _index;
    private bool _playMusic;
    private Action _after;
    private readonly List<StoryTween> _effects = new List<StoryTween>();

    // Puts the player on the layer of the menu's UI.
    public void ConfigForMenu()
    {
        GameObject root = GameObject.Find("UI Root");
        if (root == null) return;
        gameObject.layer = root.layer;
        NGUITools.SetChildLayer(transform, root.layer);
    }

    public void SetAfter(Action after)
    {
        _after = after;
    }

    public void Show(JSONNode story, bool playMusic = false, Action onFinished = null)
    {
        if (onFinished != null) _after = onFinished;
        _messages = story["messages"].AsArray;
        _index = -1;
        _playMusic = playMusic;
        isShow = true;
        gameObject.SetActive(true);
        Next();
    }

    private void OnClick()
    {
        Next();
    }

    private void Next()
    {
        StoryElement[] elements = GetComponentsInChildren<StoryElement>();
        foreach (StoryElement element in elements) element.Alight();
        foreach (StoryTween effect in _effects) Destroy(effect.gameObject);
        _effects.Clear();
        if (++_index >= _messages.Count)
        {
            gameObject.SetActive(false);
            Action after = _after;
            _after = null;
            if (after != null) after();
            return;
        }
        JSONNode node = _messages[_index];
        string player = MainGameController.RunningGame.playerInfo.PlayerName;
        nameLabel.text = node["character"]["name"].Value.Replace("$name", player);
        message.message.text = node["message"].Value.Replace("$name", player);
        if (_playMusic && !string.IsNullOrEmpty(node["bg_music"].Value)) SoundManger.PlayBackgroundMusic(node["bg_music"].Value);
        foreach (JSONNode name in node["effects"].AsArray)
        {
            GameObject prefab = Resources.Load<GameObject>("Prefabs/Story/" + name.Value);
            foreach (StoryElement element in elements)
            {
                StoryTween effect = element.RideEffect(prefab);
                if (effect != null) _effects.Add(effect);
            }
        }
    }

    private void OnDisable()
    {
        isShow = false;
    }
}
