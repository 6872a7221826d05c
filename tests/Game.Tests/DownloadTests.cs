/*
 * Tests asset downloading by driving the client through HostWorld's scripted Play commands. It
 * covers patches listed by the system property reply, a zipped patch, and per-folder bundle
 * manifests. Each test changes files in the served Data folder or the device's persistent folder.
 * It then restarts or plays on, and checks the screen text, the logged Requests and the files left
 * on the device.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    public class DownloadTests : HostWorld
    {
        const string Confirm = "click UI Root/UIAlert/UIGrid/Btn_Confirm";
        /// <summary>
        /// Maps a file name to its place in the device's persistent Assets folder, where downloaded
        /// patches and bundles are written.
        /// </summary>
        string Assets(string file) { return Path.Combine(Device, "persistent", "Assets", file); }

        [Fact]
        public void PatchesHeldAreSkippedAndAMissingOneIsFetchedAgain()
        {
            // The first run confirms the download prompt and waits, so the patches are on the
            // device before the restart.
            Play("wait 2", Confirm, "wait 3");
            Start();
            Assert.Contains("Login/Buttons/Start/Label: Start", Play("wait 2", "screen"));
            // After the restart the property request carries the held asset version 1, and no
            // assets/ file is fetched because the patches are already held.
            Assert.Contains(Requests(), r => r.StartsWith("api/system/property") && r.Contains("asset_v=1&"));
            Assert.DoesNotContain(Requests(), r => r.StartsWith("assets/"));
            // Deleting one patch makes the next start prompt for a download, and that file alone
            // is requested again.
            File.Delete(Assets("randnameA.conf"));
            Start();
            Assert.Contains("UIAlert/Message: 將開始下載遊戲資源包", Play("wait 2", "screen"));
            Play(Confirm, "wait 3");
            Assert.Equal(new[] { "assets/randnameA.conf" }, Requests().Where(r => r.StartsWith("assets/")));
            Assert.True(File.Exists(Assets("randnameA.conf")));
        }

        [Fact]
        public void AZipPatchIsUnpackedIntoTheAssetsAndItsMusicPlays()
        {
            // Builds a zip on the served side holding one MP3 entry, and the property reply
            // written below lists it as the single patch of asset version 2.
            using (ZipArchive zip = ZipFile.Open(Path.Combine(Data, "assets", "sound.zip"), ZipArchiveMode.Create))
            using (StreamWriter w = new StreamWriter(zip.CreateEntry("bgm/bgm_main.mp3").Open())) w.Write("ID3 zipped");
            File.WriteAllText(Path.Combine(Data, "system", "property.json"),
                "{\"download_path\":\"http://{{server}}/\",\"asset\":[{\"version\":2,\"patchs\":[{\"filename\":\"sound.zip\",\"url\":\"assets/sound.zip\"}]}]}");
            ToLobby();
            Assert.Equal("ID3 zipped", File.ReadAllText(Assets("bgm/bgm_main.mp3")));
            // Once the zip is unpacked, the device setting file records asset version 2 and the
            // background music plays the unpacked track.
            Assert.Contains("\"AssetVersion\":2", File.ReadAllText(Path.Combine(Device, "persistent", "setting.json")));
            Assert.Contains("_soundManager/BGM: sound bgm_main.mp3 at 1", Screen());
        }

        [Fact]
        public void BundlesFollowTheirManifests()
        {
            // The first run downloads the bundles named in the served manifests for gods and
            // battlebg.
            Play("wait 2", Confirm, "wait 5");
            Assert.True(File.Exists(Assets("AssetBundles/gods/8001.unity3d")));
            Assert.True(File.Exists(Assets("AssetBundles/battlebg/bg1.unity3d")));
            string server = Path.Combine(Data, "user", "builder", "ab03_android");
            // Rewrites the manifests so gods also lists 8002, whose bundle file is added, and
            // battlebg lists bg1 with the value 0.
            File.WriteAllText(Path.Combine(server, "gods", "gods.json"), "{\"8001\":1,\"8002\":2}");
            File.WriteAllText(Path.Combine(server, "gods", "8002.unity3d"), "bundle");
            File.WriteAllText(Path.Combine(server, "battlebg", "battlebg.json"), "{\"bg1\":0}");
            Start();
            Play("wait 2");
            // Only the 8002 bundle is fetched, and bg1 is expected to be gone from the device
            // after its manifest entry changed.
            Assert.Equal(new[] { "user/builder/ab03_android/gods/8002.unity3d" }, Requests().Where(r => r.EndsWith(".unity3d")));
            Assert.True(File.Exists(Assets("AssetBundles/gods/8002.unity3d")));
            Assert.False(File.Exists(Assets("AssetBundles/battlebg/bg1.unity3d")));
        }

        [Fact]
        public void TheLeadersPictureIsLoadedFromTheDownloadedAssets()
        {
            // Before the download no leader picture is shown; after reaching the lobby the lead
            // loader shows a 1x1 image taken from the downloaded assets.
            Assert.DoesNotContain("petImage/ui1: image", Play("wait 2", "screen"));
            ToLobby();
            Assert.Contains("Controllers/Main/leadLoader/ui1: image 1x1", Screen());
        }
    }
}
