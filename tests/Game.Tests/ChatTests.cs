/*
 * Checks room chat and emoji handling by driving the UI with scripted lines. Play runs click, type
 * and wait steps and, for screen, returns a dump of widget paths and texts that the asserts
 * search. Messages from another room member come in through Emit and are read back from
 * SocketPlayers.Inbox, and the last test builds a UIEmojiLabel directly.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ChatTests : HostWorld
    {
        const string Chat = "UI Root/Camera/Controllers/Main/Chat(Clone)/", Bubbles = Chat + "List/Table/", Templates = Chat + "Messager/Templates/";

        /// <summary>
        /// Joins the first room in the coop list and opens its chat; the caller does not use the
        /// returned screen dump.
        /// </summary>
        string InRoomChat() { ToLobby(); return Play("click UI Root/Camera/Controllers/Main/Coop", "wait 3", "click UI Root/Camera/Controllers/Main/Coop(Clone)/List/View/Grid/Cell 0/Join", "wait 3", "click UI Root/Camera/NavBar/Chat", "wait 2", "screen"); }

        [Fact]
        public void RoomChatCarriesWordsPhrasesAndEmoji()
        {
            InRoomChat();
            Play("type " + Chat + "Messager/Input/Text Hi all", "wait 1");
            this.Emit(this.Member("10002"), "lobby_room_chat", "{\"message\":\"Hello 😀\",\"leaderPet\":\"1045\"}");
            string chat = Play("wait 1", "screen");
            Assert.Contains(Bubbles + "chatBubble_1/Name: Mira", chat);
            // The incoming emoji is drawn as a child named by its code point in upper-case hex,
            // 1F600 for 😀.
            Assert.Contains(Bubbles + "chatBubble_1/Message/1F600: 1F600", chat);
            Play("click " + Chat + "Messager/Input/Phrases", "wait 1", "click " + Templates + "Phrases/Pages/Grid 0/TemplateCell 02", "wait 1",
                 "click " + Chat + "Messager/Input/Emoji", "wait 1", "click " + Templates + "Emoji/Pages/Grid 0/EmojiTemplateCell 01", "wait 1");
            Assert.Contains(Bubbles + "chatBubble_2/Message: Need a healer.", Screen());
            // Only Tester's outgoing messages are kept, in send order. The regex takes the first
            // message value up to a quote, and the verbatim string expects the emoji as a JSON
            // escape of its UTF-16 surrogate pair.
            Assert.Equal(new[] { "Hi all", "Need a healer.", @"\uD83D\uDE02" }, SocketPlayers.Inbox(this.Member("10002")).Where(m => m.StartsWith("lobby_room_chat_response") && m.Contains("\"who\":\"Tester\""))
                .Select(m => System.Text.RegularExpressions.Regex.Match(m, "\"message\":\"([^\"]*)\"").Groups[1].Value));
        }

        [Fact]
        public void PhrasesEditedInTheSettingsAreOfferedAndCutTo20Bytes()
        {
            ToLobby();
            const string Cell = "UI Root/Camera/Controllers/Main/ChatTemplates(Clone)/List/Grid/TemplateCell 00/Input";
            Play("click UI Root/Camera/NavBar/TopBar/Settings", "wait 1", "click UI Root/Camera/Controllers/Main/Settings(Clone)/ChatPhrases", "wait 2", "type " + Cell + " Go go 一二三四五六七八");
            // The cut matches one byte per ASCII character and two per CJK character: 6 + 7 × 2 =
            // 20, while an eighth would make 22. The trailing newline checks that nothing follows.
            Assert.Contains(Cell + ": Go go 一二三四五六七\n", Screen());
            Play("click UI Root/Camera/NavBar/BackButton", "wait 1", "click UI Root/Camera/NavBar/BackButton", "wait 2");
            Assert.Contains(Templates + "Phrases/Pages/Grid 0/TemplateCell 00/Label: Go go 一二三四五六七\n",
                Play("click UI Root/Camera/Controllers/Main/Coop", "wait 3", "click UI Root/Camera/Controllers/Main/Coop(Clone)/List/View/Grid/Cell 0/Join", "wait 3",
                     "click UI Root/Camera/NavBar/Chat", "wait 2", "click " + Chat + "Messager/Input/Phrases", "wait 1", "screen"));
        }

        [Fact]
        public void EmojiAreFoundAsPairsAndNamedBothWays()
        {
            Assert.True(UIEmojiLabel.HasEmoji("go 😍"));
            Assert.False(UIEmojiLabel.HasEmoji("go :)"));
            Assert.False(UIEmojiLabel.HasEmoji("x"));
            Assert.Equal("1F60D", UIEmojiLabel.EmojiToSpriteName("😍"));
            Assert.Equal("😍", UIEmojiLabel.SpriteNameToEmoji("1F60D"));
        }

        [Fact]
        public void EmojiSitsOnItsOwnSpaceAfterColourCodesAndALineBreak()
        {
            UIEmojiLabel label = new GameObject("Message").AddComponent<UIEmojiLabel>();
            label.emAtlas = new GameObject("Emoji").AddComponent<UIAtlas>();
            label.trueTypeFont = Font.CreateDynamicFontFromOSFont("Arial", 22);
            Engine.Step();
            // Colour codes are stripped and the line break gets no quad, so H and i fill vertices
            // 0 to 7. Index 8 is then the bottom-left corner of the emoji's first UTF-16 unit on
            // the second line.
            label.text = "[ff0000]Hi[-]\n😀";
            Assert.True(Engine.RunUntil(() => label.transform.Find("1F600") != null, 1f));
            Assert.Equal(label.geometry.verts[8], label.transform.Find("1F600").localPosition);
        }
    }
}
