/*
 * Draws emoji inside an NGUI label by swapping each recognized two-character emoji for one wide
 * placeholder space and then laying pooled sprites over the placeholder glyphs. Setting text
 * destroys the old sprites and restarts a coroutine. The coroutine writes the placeholder string
 * through base.text and waits a frame so the label can rebuild its geometry. It then takes sprites
 * from UIEmojiWrapper, which OnStart initializes with emAtlas. Finally it sizes each sprite to the
 * placeholder's glyph width and moves it to the first vertex of that glyph's quad. Two static
 * switch tables convert between emoji strings and atlas sprite names.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


public class UIEmojiLabel : UILabel
{
    /// <summary>
    /// Atlas handed to the shared UIEmojiWrapper in OnStart; the wrapper is the source of the emoji
    /// sprites.
    /// </summary>
    public UIAtlas emAtlas;

    private static Dictionary<string, int> EmojiSize;
    private static Dictionary<string, int> EmojiIndexPool;
    private string original = string.Empty;
    /// <summary>
    /// Placeholder written in place of each emoji, so the label reserves one wide glyph where the
    /// sprite will be drawn.
    /// </summary>
    private readonly char emSpace = '\u2001';
    /// <summary>
    /// Sprites placed for the current text; they are children of this label and are destroyed on
    /// the next text change.
    /// </summary>
    private List<GameObject> mEmojiList = new List<GameObject>();
    /// <summary>
    /// Handle to the running placement coroutine, kept so that a newer text can stop an older run.
    /// </summary>
    private Coroutine mEmojiRoutine;
    protected override void OnStart()
    {
        base.OnStart();
        // The wrapper must be initialized with the atlas before any coroutine calls GetEmoji on
        // it.
        UIEmojiWrapper.Instance.Init(emAtlas);
    }

    /// <summary>
    /// One emoji found by the scan: pos is its index in the placeholder string, not in the input,
    /// and emoji is its sprite name.
    /// </summary>
    private class PosStringTuple
    {
        public int pos;
        public string emoji;
    }

    /// <summary>
    /// Editor context-menu hooks that assign text containing a surrogate pair, to exercise the
    /// emoji path.
    /// </summary>
    [ContextMenu("Test1")]
    public void Test1()
    {
        text = "Hello\ud83d\ude01";
    }
    [ContextMenu("Test2")]
    public void Test2()
    {
        text = "\ud83d\ude05";
    }

    public override string text
    {
        get
        {
            return base.text;
        }
        // A null or empty value clears the text only when some text is present. Any other new
        // value is stored and then processed. In both cases the old sprites are dropped and
        // placement restarts through TextChanged.
        set
        {
            if (mText == value) return;
            if (string.IsNullOrEmpty(value))
            {
                if (!string.IsNullOrEmpty(mText))
                {
                    mText = string.Empty;
                    MarkAsChanged();
                    TextChanged();
                    ProcessAndRequest();
                }
            }
            else if (mText != value)
            {
                mText = value;
                //rest label
                MarkAsChanged();
                TextChanged();
                ProcessAndRequest();
            }
            // Runs for every value that differs from mText, including the case where clearing did
            // nothing because the label was already empty.
            if (autoResizeBoxCollider) ResizeCollider();
        }
    }

    
     
    /// <summary>
    /// Removes the previous emoji sprites and, only in play mode, starts placement for the current
    /// text. Stopping the old coroutine first keeps it from laying out sprites for text that has
    /// been replaced.
    /// </summary>
    public void TextChanged()
    {
        //try remove old emoji
        foreach (GameObject obj in mEmojiList)
        {
            // Destroy is deferred until the end of the frame, so the object is hidden and
            // unparented first to stop it rendering or counting as a child in the meantime.
            obj.SetActive(false);
            obj.transform.parent = null;
            Destroy(obj);
        }
        mEmojiList.Clear();
        //start next emoji
        if(Application.isPlaying)
        {
            if (mEmojiRoutine != null) StopCoroutine(mEmojiRoutine);
            // Reads the text property, which returns the value just stored in mText.
            mEmojiRoutine = StartCoroutine(SetUITextThatHasEmoji(text));
        }
            
    }

    //检查字符串中是否有emoji
    public static bool HasEmoji(string inputString)
    {
        bool result = false;
        for (var i = 0; !result && i < inputString.Length - 1; i++)
        {
            result |= !string.IsNullOrEmpty(EmojiToSpriteName(inputString.Substring(i, 2)));
        }
        return result;
    }

    /// <summary>
    /// Runs as a coroutine in three stages separated by end-of-frame waits: rewrite the text with
    /// placeholders, fetch sprites, then size and position them.
    /// </summary>
    public IEnumerator SetUITextThatHasEmoji(string inputString)
    {
        List<PosStringTuple> emojiReplacements = new List<PosStringTuple>();
        var sb = new StringBuilder();
        string emoji = string.Empty;
        // For example, "Hello" followed by a two-char emoji has length 7. At i = 5 the pair
        // matches, so pos = 5 (the builder's length), one emSpace is appended, and i skips the
        // second char. The result is a six-char string.
        for (var i = 0; i < inputString.Length; ++i)
        {
            PosStringTuple replace = null;
            if (i < inputString.Length - 1)
            {
                // Every position that has a following char is tested as a two-char candidate, so
                // an emoji is detected wherever it starts.
                emoji = EmojiToSpriteName(inputString.Substring(i, 2));
                if (!string.IsNullOrEmpty(emoji))
                {
                    replace = new PosStringTuple
                    {
                        pos = sb.Length,
                        emoji = emoji
                    };
                }
            }

            if (replace == null)
            {
                sb.Append(inputString.Substring(i, 1));
            }
            else
            {
                emojiReplacements.Add(replace);
                sb.Append(emSpace);
                // Skips the second char of the matched pair, which the single placeholder
                // replaces.
                ++i;
            }
        }

        // Assigning through base.text skips this class's override, so the placeholder string does
        // not trigger another scan.
        base.text = sb.ToString();
        // Lets the label rebuild with the placeholder text so that geometry.verts holds its glyph
        // quads before they are read.
        yield return new WaitForEndOfFrame();

        var wrapper = UIEmojiWrapper.Instance;

        List<UISprite> sprites = new List<UISprite>();
	    int emojiIndex = 0;
        for (int i = 0; i < emojiReplacements.Count; i++)
        {
            // A null from the wrapper is recorded as a null entry, so sprites[j] stays aligned
            // with emojiReplacements[j].
            GameObject go = wrapper.GetEmoji();
            if (go != null)
            {
                go.SetActive(false);
                // Parenting to the label and resetting the transform makes the later localPosition
                // use the label's vertex space.
                go.transform.parent = transform;
                go.transform.Reset();

                sprites.Add(go.GetComponent<UISprite>());
            }
            else
            {
                sprites.Add(null);
            }
        }

        yield return new WaitForEndOfFrame();
        UISprite spt = null;

        for (int j = 0; j < emojiReplacements.Count; j++)
        {
            if (sprites[j] != null)
            {
                spt = sprites[j];
                // The label's dynamic font is set only for the measurement and cleared right after
                // it.
                NGUIText.dynamicFont = trueTypeFont;
                emojiIndex = emojiReplacements[j].pos;
                // Makes the placeholder glyph available in the font texture so that its width can
                // be read.
                NGUIText.dynamicFont.RequestCharactersInTexture(new string(emSpace, 1), fontSize, this.fontStyle);
                int size = Mathf.RoundToInt(NGUIText.GetGlyphWidth(emSpace, emojiIndex > 0 ? mPrintedSize : 0));
                // Falls back to the printed size when the font reports no usable width.
                if (size <= 0) size = mPrintedSize;

                NGUIText.dynamicFont = null;

                // the quad of the emoji's space: markup and line breaks print none, and overflow can cut the text before it
                int quad = NGUIText.StripSymbols(base.text.Substring(0, emojiReplacements[j].pos)).Replace("\n", string.Empty).Length * 4;
                // The sprite is shown only when its quad was printed. If the quad is missing, the
                // sprite stays hidden and keeps its reset position.
                spt.gameObject.SetActive(quad < geometry.verts.Count);
                string emojiKey = emojiReplacements[j].emoji;
                spt.spriteName = spt.name = emojiKey;
                // One depth above the label so the sprite draws over the placeholder space.
                spt.depth = this.depth + 1;
                spt.width = size;
                spt.height = size;
                if (quad < geometry.verts.Count)
                    spt.transform.localPosition = new Vector3(geometry.verts[quad].x, geometry.verts[quad].y);  //left bottom
                spt.UpdateVisibility(true, true);
                // Recorded so that the next TextChanged destroys it. Sprites whose slot was null
                // are not recorded.
                mEmojiList.Add(spt.gameObject);
            }
        }
    }

        /// <summary>
        /// Maps a two-char emoji string to its sprite name in the atlas. Any string not in the
        /// table gives an empty string, which callers treat as "no emoji".
        /// </summary>
        public static string EmojiToSpriteName(string v)
    {
        switch (v)
        {
            case "😀":
            return "1F600";
            case "😁":
            return "1F601";
            case "😂":
            return "1F602";
            case "🤣":
            return "1F923";
            case "😃":
            return "1F603";
            case "😄":
            return "1F604";
            case "😅":
            return "1F605";
            case "😆":
            return "1F606";
            case "😉":
            return "1F609";
            case "😊":
            return "1F60A";
            case "😋":
            return "1F60B";
            case "😎":
            return "1F60E";
            case "😍":
            return "1F60D";
            case "😘":
            return "1F618";
            case "😗":
            return "1F617";
            case "😙":
            return "1F619";
            case "😚":
            return "1F61A";
            case "☺":
            return "263A";
            case "🙂":
            return "1F642";
            case "🤗":
            return "1F917";
            case "🤩":
            return "1F929";
            case "🤔":
            return "1F914";
            case "🤨":
            return "1F928";
            case "😐":
            return "1F610";
            case "😑":
            return "1F611";
            case "😶":
            return "1F636";
            case "🙄":
            return "1F644";
            case "😏":
            return "1F60F";
            case "😣":
            return "1F623";
            case "😥":
            return "1F625";
            case "😮":
            return "1F62E";
            case "🤐":
            return "1F910";
            case "😯":
            return "1F62F";
            case "😪":
            return "1F62A";
            case "😫":
            return "1F62B";
            case "😴":
            return "1F634";
            case "😌":
            return "1F60C";
            case "😛":
            return "1F61B";
            case "😜":
            return "1F61C";
            case "😝":
            return "1F61D";
            case "🤤":
            return "1F924";
            case "😒":
            return "1F612";
            case "😓":
            return "1F613";
            case "😔":
            return "1F614";
            case "😕":
            return "1F615";
            case "🙃":
            return "1F643";
            case "🤑":
            return "1F911";
            case "😲":
            return "1F632";
            case "☹":
            return "2639";
            case "🙁":
            return "1F641";
            case "😖":
            return "1F616";
            case "😞":
            return "1F61E";
            case "😟":
            return "1F61F";
            case "😤":
            return "1F624";
            case "😢":
            return "1F622";
            case "😭":
            return "1F62D";
            case "😦":
            return "1F626";
            case "😧":
            return "1F627";
            case "😨":
            return "1F628";
            case "😩":
            return "1F629";
            case "🤯":
            return "1F92F";
            case "😬":
            return "1F62C";
            case "😰":
            return "1F630";
            case "😱":
            return "1F631";
            case "😳":
            return "1F633";
            case "🤪":
            return "1F92A";
            case "😵":
            return "1F635";
            case "😡":
            return "1F621";
            case "😠":
            return "1F620";
            case "🤬":
            return "1F92C";
            case "😷":
            return "1F637";
            case "🤒":
            return "1F912";
            case "🤕":
            return "1F915";
            case "🤢":
            return "1F922";
            case "🤮":
            return "1F92E";
            case "🤧":
            return "1F927";
            case "😇":
            return "1F607";
            case "🤠":
            return "1F920";
            case "🤡":
            return "1F921";
            case "🤥":
            return "1F925";
            case "🤫":
            return "1F92B";
            case "🤭":
            return "1F92D";
            case "🧐":
            return "1F9D0";
            case "🤓":
            return "1F913";
            case "😈":
            return "1F608";
            case "👿":
            return "1F47F";
            case "👹":
            return "1F479";
            case "👺":
            return "1F47A";
            case "💀":
            return "1F480";
            case "☠":
            return "2620";
            case "👻":
            return "1F47B";
            case "👽":
            return "1F47D";
            case "👾":
            return "1F47E";
            case "🤖":
            return "1F916";
            case "💩":
            return "1F4A9";
            case "😺":
            return "1F63A";
            case "😸":
            return "1F638";
            case "😹":
            return "1F639";
            case "😻":
            return "1F63B";
            case "😼":
            return "1F63C";
            case "😽":
            return "1F63D";
            case "🙀":
            return "1F640";
            case "😿":
            return "1F63F";
            case "😾":
            return "1F63E";
            case "🙈":
            return "1F648";
            case "🙉":
            return "1F649";
            case "🙊":
            return "1F64A";
        }
        return string.Empty;
    }

    /// <summary>
    /// Reverse of EmojiToSpriteName: it maps a sprite name back to its emoji string and returns an
    /// empty string for an unknown name.
    /// </summary>
    public static string SpriteNameToEmoji(string v)
    {
        switch (v)
        {
            case "1F600":
                return "😀";
            case "1F601":
                return "😁";
            case "1F602":
                return "😂";
            case "1F923":
                return "🤣";
            case "1F603":
                return "😃";
            case "1F604":
                return "😄";
            case "1F605":
                return "😅";
            case "1F606":
                return "😆";
            case "1F609":
                return "😉";
            case "1F60A":
                return "😊";
            case "1F60B":
                return "😋";
            case "1F60E":
                return "😎";
            case "1F60D":
                return "😍";
            case "1F618":
                return "😘";
            case "1F617":
                return "😗";
            case "1F619":
                return "😙";
            case "1F61A":
                return "😚";
            case "263A":
                return "☺";
            case "1F642":
                return "🙂";
            case "1F917":
                return "🤗";
            case "1F929":
                return "🤩";
            case "1F914":
                return "🤔";
            case "1F928":
                return "🤨";
            case "1F610":
                return "😐";
            case "1F611":
                return "😑";
            case "1F636":
                return "😶";
            case "1F644":
                return "🙄";
            case "1F60F":
                return "😏";
            case "1F623":
                return "😣";
            case "1F625":
                return "😥";
            case "1F62E":
                return "😮";
            case "1F910":
                return "🤐";
            case "1F62F":
                return "😯";
            case "1F62A":
                return "😪";
            case "1F62B":
                return "😫";
            case "1F634":
                return "😴";
            case "1F60C":
                return "😌";
            case "1F61B":
                return "😛";
            case "1F61C":
                return "😜";
            case "1F61D":
                return "😝";
            case "1F924":
                return "🤤";
            case "1F612":
                return "😒";
            case "1F613":
                return "😓";
            case "1F614":
                return "😔";
            case "1F615":
                return "😕";
            case "1F643":
                return "🙃";
            case "1F911":
                return "🤑";
            case "1F632":
                return "😲";
            case "2639":
                return "☹";
            case "1F641":
                return "🙁";
            case "1F616":
                return "😖";
            case "1F61E":
                return "😞";
            case "1F61F":
                return "😟";
            case "1F624":
                return "😤";
            case "1F622":
                return "😢";
            case "1F62D":
                return "😭";
            case "1F626":
                return "😦";
            case "1F627":
                return "😧";
            case "1F628":
                return "😨";
            case "1F629":
                return "😩";
            case "1F92F":
                return "🤯";
            case "1F62C":
                return "😬";
            case "1F630":
                return "😰";
            case "1F631":
                return "😱";
            case "1F633":
                return "😳";
            case "1F92A":
                return "🤪";
            case "1F635":
                return "😵";
            case "1F621":
                return "😡";
            case "1F620":
                return "😠";
            case "1F92C":
                return "🤬";
            case "1F637":
                return "😷";
            case "1F912":
                return "🤒";
            case "1F915":
                return "🤕";
            case "1F922":
                return "🤢";
            case "1F92E":
                return "🤮";
            case "1F927":
                return "🤧";
            case "1F607":
                return "😇";
            case "1F920":
                return "🤠";
            case "1F921":
                return "🤡";
            case "1F925":
                return "🤥";
            case "1F92B":
                return "🤫";
            case "1F92D":
                return "🤭";
            case "1F9D0":
                return "🧐";
            case "1F913":
                return "🤓";
            case "1F608":
                return "😈";
            case "1F47F":
                return "👿";
            case "1F479":
                return "👹";
            case "1F47A":
                return "👺";
            case "1F480":
                return "💀";
            case "2620":
                return "☠";
            case "1F47B":
                return "👻";
            case "1F47D":
                return "👽";
            case "1F47E":
                return "👾";
            case "1F916":
                return "🤖";
            case "1F4A9":
                return "💩";
            case "1F63A":
                return "😺";
            case "1F638":
                return "😸";
            case "1F639":
                return "😹";
            case "1F63B":
                return "😻";
            case "1F63C":
                return "😼";
            case "1F63D":
                return "😽";
            case "1F640":
                return "🙀";
            case "1F63F":
                return "😿";
            case "1F63E":
                return "😾";
            case "1F648":
                return "🙈";
            case "1F649":
                return "🙉";
            case "1F64A":
                return "🙊";
        }
        return string.Empty;
    }
}
