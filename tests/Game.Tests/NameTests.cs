/*
 * Writes two one-word JSON lists into the Assets folder under the persistent data path, then
 * checks that RandomNamer joins the word from the first list to the word from the second with no
 * separator.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class NameTests : TestWorld
    {
        [Fact]
        public void RandomNameJoinsTheDownloadedWordLists()
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/Assets");
            File.WriteAllText(Application.persistentDataPath + "/Assets/randnameA.conf", "[\"Brave\"]");
            File.WriteAllText(Application.persistentDataPath + "/Assets/randnameB.conf", "[\"Knight\"]");
            RandomNamer namer = new GameObject("namer").AddComponent<RandomNamer>();
            Assert.Equal("BraveKnight", namer.GetName());
        }
    }
}
