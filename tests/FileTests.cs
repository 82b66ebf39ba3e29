/*
 * Checks saving and loading faces as files: a save from the window writes a PNG into FaceDir whose
 * name holds category and name and whose last chunks carry a small thumbnail and the encoded face,
 * and the load panel lists such files and applies one on click. Further tests pin name splitting,
 * FaceParameters round trips, version gating of fields and one PNG chunk's bytes. Tests that touch
 * the folder empty it first, because several asserts expect exactly the files written there.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using UnityEngine;
using Xunit;
using Example;
using COM3D2.StudioExFaceManager.Plugin;
using static Tests.Studio;

namespace Tests
{
    public class FileTests
    {
        /// <summary>
        /// Exists is checked because Directory.Delete throws on a missing folder; recreating the
        /// folder empty limits Single() and the listings to files the calling test writes.
        /// </summary>
        static void ClearFaces()
        {
            if (Directory.Exists(FaceDir)) Directory.Delete(FaceDir, true);
            Directory.CreateDirectory(FaceDir);
        }

        [Fact]
        public void SaveWritesAPngWithTheSmallThumbnailAndTheFace()
        {
            ClearFaces();
            // Eye slider 7 at 0.25 is the value the saved chunk must give back as
            // pdExFaceParamEyes[0].
            StudioHost host = Open("click 目設定", "frame", "slider 7 0.25", "frame", "click ファイル", "frame");
            Run(host, "text 1 my_smile", "frame", "text 2 wink", "click 表情設定ファイル保存", "frame");
            string file = Directory.GetFiles(FaceDir).Single();
            // The half-width underscore typed in the category comes out full-width, so the name
            // still splits into category, name and a 14-digit stamp.
            Assert.Matches(@"Face_my＿smile_wink_\d{14}\.face\.png$", file);
            FaceFileManager manager = new FaceFileManager();
            manager.OpenFaceFileFolder();
            Assert.Equal("wink", manager.hDicLoadFiles["my＿smile"].Single().pszName);

            byte[] data = File.ReadAllBytes(file);
            Texture2D thumbnail = new Texture2D(1, 1);
            Assert.True(thumbnail.LoadImage(data));
            Assert.Equal(new[] { 133, 200 }, new[] { thumbnail.width, thumbnail.height });
            PNGChunk[] chunks = PNGConverter.Decode(data);
            Assert.Equal("IHDR", chunks[0].Header);
            Assert.Equal(new[] { "fpST", "fpFP", "IEND" }, chunks.Skip(chunks.Length - 3).Select(c => c.Header));
            // fpST is itself a PNG of 66x100, the size the load panel's buttons show.
            Assert.True(thumbnail.LoadImage(chunks[chunks.Length - 3].Data));
            Assert.Equal(new[] { 66, 100 }, new[] { thumbnail.width, thumbnail.height });
            Assert.Equal(0.25f, new FaceParameters(chunks[chunks.Length - 2].DecodeData).pdExFaceParamEyes[0]);
            Assert.True(host.SelectedMaid.GetComponent<IKManager>().transform.Find("ATTACHPOINT").GetComponent<GizmoRender>().Visible);
        }

        [Fact]
        public void LoadPanelListsTheFilesAndAppliesTheClickedOne()
        {
            ClearFaces();
            // With V as 0.5 the script builds the face to save; with V as 0 it zeroes the same
            // sliders and clicks the two toggle buttons again, switching them off.
            string[] face = { "click 目設定", "frame", "slider 1 V", "slider 7 V", "frame", "click 効果", "frame", "click 頭部ロック", "click ハイライト消去", "frame", "click Mod", "frame", "slider 1 V", "frame", "click ファイル", "frame" };
            StudioHost host = Open(face.Select(l => l.Replace("V", "0.5")).ToArray());
            Run(host, "text 2 smile", "click 表情設定ファイル保存", "frame");
            // A well-named file with no PNG inside must still be listed, with no image.
            File.WriteAllText(Path.Combine(FaceDir, "Face_broken_bad_20260101000000.face.png"), "this is not a png file");
            Run(host, face.Select(l => l.Replace("V", "0")).ToArray());
            Maid alice = host.SelectedMaid;
            Assert.False(alice.body0.boLockHeadAndEye);

            string output = Run(host, "click ロード画面を表示", "frame", "frame");
            // The panel sits at x 1105, 405 px left of the main window's default 1510; the face
            // saved without a category falls under the default label.
            foreach (string line in new[] { "Window \"表情設定ファイル一覧\" (x:1105, y:20", "Label 通常", "Button [image:66x100]", "Label smile", "Label broken", "Button [image:none]", "Label bad" })
            {
                Assert.Contains(line, output);
            }
            Run(host, "click [image:66x100]", "frame");
            Assert.Equal(0.5f, Blend(alice, "hitomis"));
            Assert.Equal(0.5f, Blend(alice, "mod_a"));
            Assert.Equal(0.5f, Blend(alice, "eyeclose"));
            Assert.True(alice.body0.boLockHeadAndEye);
            Assert.Equal("_i_skinhi002.menu", alice.GetProp(MPN.eye_hi).strFileName);

            // ≫ moves the panel to 1915, 405 px to the right of 1510.
            Assert.Contains("Window \"表情設定ファイル一覧\" (x:1915, y:20", Run(host, "click ≫", "frame", "frame"));
            Run(host, "scene SceneTitle");
            Assert.Equal("false", (string)XElement.Load(ConfigPath).Element("LoadPanelOnLeft"));
        }

        [Fact]
        public void FileNamesSplitIntoCategoryAndName()
        {
            ClearFaces();
            File.WriteAllText(Path.Combine(FaceDir, "Face_cat_name_20260101000000.face.png"), "not a png, three parts");
            // With one part only, the category is empty and the name keeps .face.
            File.WriteAllText(Path.Combine(FaceDir, "Face_solo.face.png"), "not a png, two parts");
            FaceFileManager manager = new FaceFileManager();
            manager.OpenFaceFileFolder();
            Assert.Equal("name", manager.hDicLoadFiles["cat"].Single().pszName);
            Assert.Equal("solo.face", manager.hDicLoadFiles[""].Single().pszName);
            Assert.Null(manager.hDicLoadFiles["cat"].Single().hFaceParam);
        }

        /// <summary>
        /// Sets a non-default value in each area the binary covers, so a round trip that drops any
        /// area changes the bytes.
        /// </summary>
        static FaceParameters Sample()
        {
            FaceParameters p = new FaceParameters();
            p.pdFaceParamEyes[0] = 0.5f;
            p.pdExFaceParamMouths[3] = 0.25f;
            p.pflgPrimaryAdditionalFaceState[9] = true;
            p.pdTertiaryAdditionalParams[1] = -0.5f;
            p.flgRemoveHighlight = true;
            p.pszLeftHighlightMenu = "_i_skinhi001.menu";
            p.hDicModParameters["mod_a"] = 0.75f;
            p.hHeadLockState.flgEnableLock = true;
            p.hHeadLockState.flgEyeLockMode = HeadLockManager.EEyeLockMode.Inverse;
            p.hHeadLockState.hCurrentEyeLLocalRotation = Quaternion.Euler(0f, 10f, 0f);
            p.hHeadLockState.dScaleEyeL = 0.5f;
            return p;
        }

        [Fact]
        public void FaceParametersRoundTripThroughBinaryAndCompressedBase64()
        {
            FaceParameters q = new FaceParameters();
            q.SetCompressedBase64(Sample().GetCompressedBase64());
            Assert.Equal(Sample().GetBinary(), q.GetBinary());
            Assert.Equal(Sample().GetBinary(), new FaceParameters(Sample().GetBinary()).GetBinary());
            Assert.Equal(Sample().GetBinary(), new FaceParameters(Sample().GetCompressedBase64()).GetBinary());
            byte[] bytes = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
            Assert.Equal(bytes, CompressedBase64.Decode(CompressedBase64.Encode(bytes)));
        }

        [Theory]
        [InlineData(1000, false, 0, false)]
        [InlineData(1100, true, 0, false)]
        [InlineData(1300, true, 1, false)]
        [InlineData(1400, true, 1, true)]
        public void OlderVersionsReadOnlyTheirFields(int version, bool highlight, int mods, bool locked)
        {
            byte[] buf = Sample().GetBinary();
            // The binary opens with the version as a 4-byte int; per the table, 1100 adds the
            // highlight flag, 1300 the mods and 1400 the head lock.
            System.BitConverter.GetBytes(version).CopyTo(buf, 0);
            FaceParameters q = new FaceParameters(buf);
            Assert.Equal(0.5f, q.pdFaceParamEyes[0]);
            Assert.True(q.pflgPrimaryAdditionalFaceState[9]);
            Assert.Equal(highlight, q.flgRemoveHighlight);
            Assert.Equal(mods, q.hDicModParameters.Count);
            Assert.Equal(locked, q.hHeadLockState.flgEnableLock);
        }

        [Fact]
        public void ChunkCarriesItsCrcAndANonPngBufferHasNoChunks()
        {
            // Zero length, the type in ASCII, then the PNG CRC-32 of an empty IEND.
            Assert.Equal(new byte[] { 0, 0, 0, 0, 73, 69, 78, 68, 0xAE, 0x42, 0x60, 0x82 }, new PNGChunk("IEND", new byte[0], false).GetBytes());
            Assert.Empty(PNGConverter.Decode(Encoding.ASCII.GetBytes("this is not a png file")));
        }
    }
}
