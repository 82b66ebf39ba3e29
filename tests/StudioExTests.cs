/*
 * Exercises the plugin's responses to the studio's save, load, edit-mode and screenshot events,
 * sent as studioex commands. Saved builds the two-maid scene that every save and load test starts
 * from; the saved XML holds one Maid element per maid with index, name, GUID and the face as
 * compressed Base64, and loading matches entries to maids by GUID.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;
using Example;
using COM3D2.StudioExFaceManager.Plugin;
using static Tests.Studio;

namespace Tests
{
    public class StudioExTests
    {
        const string PluginName = "COM3D2.StudioExFaceManager.Plugin";

        // Alice: 瞳を小さく 0.25・ハイライト消去・頭部ロック、Beth: 瞳を小さく 0.5 で保存したスタジオ
        static StudioHost Saved()
        {
            StudioHost host = Open("click 目設定", "frame", "slider 7 0.25", "frame", "click 効果", "frame", "click ハイライト消去", "click 頭部ロック", "frame",
                "click ▶", "click 目設定", "frame", "slider 7 0.5", "frame", "click ◀", "frame", "studioex Save");
            return host;
        }

        /// <summary>
        /// The index is zero-based here, while the saved Index values start at 1.
        /// </summary>
        static Maid Maid(int index) { return GameMain.Instance.CharacterMgr.GetMaid(index); }

        [Fact]
        public void PluginRegistersAndSavesOneEntryPerMaid()
        {
            StudioHost host = Saved();
            Assert.Equal(new[] { PluginName }, host.hStudioEx.RegisteredPlugins);
            // The first saved block for the plugin holds the Maid elements.
            XElement[] maids = host.hStudioEx.SavedData[PluginName][0].Elements("Maid").ToArray();
            Assert.Equal(new[] { "1", "2" }, maids.Select(m => m.Element("Index").Value));
            Assert.Equal(new[] { "Alice", "Beth" }, maids.Select(m => m.Element("Name").Value));
            Assert.Equal(Maid(0).status.guid, maids[0].Element("GUID").Value);
            FaceParameters face = new FaceParameters();
            face.SetCompressedBase64(maids[0].Element("Face").Value);
            Assert.Equal(0.25f, face.pdExFaceParamEyes[0]);
            Assert.True(face.flgRemoveHighlight);
            Assert.True(face.hHeadLockState.flgEnableLock);
        }

        [Fact]
        public void LoadGivesEachMaidHerFaceByGuid()
        {
            StudioHost host = Saved();
            // Changes the first maid after saving, with the slider at 0.75 and head lock toggled
            // off, so the load has something to undo.
            Run(host, "click 目設定", "frame", "slider 7 0.75", "frame", "click 効果", "frame", "click 頭部ロック", "frame");
            Run(host, "studioex LoadFinishing");
            Assert.Equal(0.25f, Blend(Maid(0), "hitomis"));
            Assert.Equal(0.5f, Blend(Maid(1), "hitomis"));
            Assert.True(Maid(0).body0.boLockHeadAndEye);
        }

        [Fact]
        public void MaidWhoseGuidIsNotInTheDataTakesTheNextUnusedEntry()
        {
            StudioHost host = Saved();
            XElement data = host.hStudioEx.SavedData[PluginName][0];
            // Drops the first entry and gives the remaining one a GUID no maid has: maid 0,
            // unmatched, takes that entry's 0.5, and maid 1 finds no unused entry left, so her
            // 0.75 stays.
            data.Elements("Maid").First().Remove();
            data.Element("Maid").Element("GUID").Value = "stranger";
            Maid(1).body0.Face.morph.dicBlendSet["通常"][(int)Maid(1).body0.Face.morph.hash["hitomis"]] = 0.75f;
            Run(host, "studioex LoadFinishing");
            Assert.Equal(0.5f, Blend(Maid(0), "hitomis"));
            Assert.Equal(0.75f, Blend(Maid(1), "hitomis"));
        }

        [Fact]
        public void LoadWithNoDataForThePluginChangesNothing()
        {
            StudioHost host = Saved();
            host.hStudioEx.SavedData.Clear();
            Run(host, "click ▶", "click 目設定", "frame", "slider 7 0.75", "frame");
            // With no data for the plugin the load only logs a message.
            Assert.Contains("拡張データを取得できませんでした", Run(host, "studioex LoadFinishing"));
            Assert.Equal(0.75f, Blend(Maid(1), "hitomis"));
        }

        [Fact]
        public void LeaveEnterAndFinishingRoundTripTheEditMode()
        {
            StudioHost host = Saved();
            Run(host, "click ▶", "click 効果", "frame", "click ハイライト消去", "frame", "click ◀", "frame");
            Run(host, "click 目設定", "frame", "slider 7 0.75", "frame");
            // Leaving the edit mode prints the saved XML and puts the first maid's head lock and
            // highlight item back to normal.
            Assert.Contains("<Face>", Run(host, "studioex Leave"));
            Assert.False(Maid(0).body0.boLockHeadAndEye);
            Assert.Equal("_i_skinhi001.menu", Maid(0).GetProp(MPN.eye_hi).strFileName);
            Assert.Equal("_i_skinhi002.menu", Maid(1).GetProp(MPN.eye_hi).strFileName);

            Run(host, "studioex Enter");
            Assert.Equal("_i_skinhi002.menu", Maid(0).GetProp(MPN.eye_hi).strFileName);
            // Zeroing the morph shows that EnterFinishing reapplies the 0.75 rather than leaving
            // an old value in place.
            Maid(0).body0.Face.morph.dicBlendSet["通常"][(int)Maid(0).body0.Face.morph.hash["hitomis"]] = 0f;
            Run(host, "studioex EnterFinishing");
            Assert.Equal(0.75f, Blend(Maid(0), "hitomis"));
            Assert.True(Maid(0).body0.boLockHeadAndEye);

            // Finish returns both maids' highlight items to the normal menus.
            Run(host, "studioex Finish");
            Assert.Equal("_i_skinhi001.menu", Maid(0).GetProp(MPN.eye_hi).strFileName);
            Assert.Equal("_i_skinhi001_r.menu", Maid(1).GetProp(MPN.eye_hi_r).strFileName);
        }

        [Fact]
        public void ScreenshotModeHidesTheWindowAndShowsItAgain()
        {
            StudioHost host = Open();
            // The window is hidden while the screenshot mode runs and shown again after it.
            Assert.DoesNotContain("Window", Run(host, "studioex StartSS", "frame"));
            Assert.Contains("Window", Run(host, "studioex FinishSS", "frame"));
        }
    }
}
