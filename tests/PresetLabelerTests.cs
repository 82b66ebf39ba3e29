/*
 * Runs the preset labeler through the host's presets command, which writes each named preset's
 * thumbnail as a PNG into OutDir, and reads the pixels back. The rule that applies comes from
 * ConfigFile: one test deletes it so the default gets written, others write their own with
 * WriteConfig before labelling. Bands and the raw column checks read the rightmost column, where
 * an untouched pixel has red 160, as the disabled-plugin test shows.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using Xunit;
using Example;
using COM3D2.PresetLabeler.Managed;
using static Tests.Studio;

namespace Tests
{
    public class PresetLabelerTests
    {
        static readonly string ConfigFile = Path.Combine(Dir, "Config", "PresetLabeler.xml");
        static readonly string OutDir = Path.Combine(Path.GetTempPath(), "presetlabeler-tests");
        /// <summary>
        /// Name, 14-digit stamp and type follow the prefix; the second name has one field only.
        /// </summary>
        const string AliceName = "pre_Alice_20261210123456_Maid.preset";
        const string BoName = "pre_Bo.preset";

        // パッチされたゲームと同じくラベルを描かせ、書き出されたサムネイルを読む
        static Dictionary<string, Color32[]> Label(out string output, params string[] names)
        {
            output = Run(new StudioHost(), "presets " + OutDir + " " + string.Join(" ", names));
            return names.ToDictionary(n => n, n =>
            {
                Texture2D tex = new Texture2D(1, 1);
                tex.LoadImage(File.ReadAllBytes(Path.Combine(OutDir, n + ".png")));
                return tex.GetPixels32();
            });
        }

        // 右端の列で、下端から・上端から続く塗られた行の数（小さい順）
        static int[] Bands(Color32[] pixels)
        {
            // Rows are 138 pixels wide, so index y*138+137 is the last pixel of row y; a row
            // counts as painted when its red is not 160.
            int[] rows = Enumerable.Range(0, 200).Select(y => pixels[y * 138 + 137].r == 160 ? 0 : 1).ToArray();
            // Sorting makes the result independent of which end comes first: a band of 11 at one
            // end and 27 at the other gives {11, 27}, and an unpainted end gives 0 first.
            return new[] { rows.TakeWhile(r => r == 1).Count(), rows.Reverse().TakeWhile(r => r == 1).Count() }.OrderBy(n => n).ToArray();
        }

        static void WriteConfig(PresetLablerConfig config)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            using (FileStream fs = new FileStream(ConfigFile, FileMode.Create)) new XmlSerializer(typeof(PresetLablerConfig)).Serialize(fs, config);
        }

        [Fact]
        public void DefaultRuleIsWrittenAndLabelsNameDateAndTypeIcon()
        {
            // With no config the labeler writes its default rule, which is checked next.
            File.Delete(ConfigFile);
            string output;
            Dictionary<string, Color32[]> result = Label(out output, AliceName, BoName, "pre_Cy_notadate_x.preset");
            Assert.True(File.Exists(ConfigFile));
            Assert.Equal(new[] { 11, 27 }, Bands(result[AliceName]));
            Assert.Equal(new[] { 0, 16 }, Bands(result[BoName]));
            Assert.Equal(new[] { 11, 27 }, Bands(result["pre_Cy_notadate_x.preset"]));
            Assert.Equal(3, output.Split('\n').Count(l => l.Contains("TypeIcon scale (0.6, 0.6, 1.0) position (49.5, -83.0, 0.0)")));
        }

        [Fact]
        public void CustomRuleWhoseKeywordsAllMatchIsUsedWithItsImages()
        {
            string front = Path.Combine(OutDir, "front.png");
            Directory.CreateDirectory(OutDir);
            Texture2D blue = new Texture2D(10, 10);
            // 10x10 pure blue is 100 pixels, the count the blue check expects.
            blue.SetPixels32(Enumerable.Repeat(new Color32(0, 0, 255, 255), 100).ToArray());
            File.WriteAllBytes(front, blue.EncodeToPNG());

            PresetLablerConfig config = new PresetLablerConfig();
            config.SetDefault();
            Rule rule = config.phCustomRules[0];
            // Both keywords must appear, so the Nurse preset falls back to the default bands.
            rule.ppszKeywords = new[] { "Alice", "Maid" };
            rule.hFixedTexture.flgEnable = true;
            rule.hFixedTexture.pszFrontTexturePath = front;
            rule.phDrawElements[0].flgEnabled = true;
            rule.phDrawElements[0].nRefIndex = 1;
            rule.phDrawElements[0].flgStackSide = EDrawElementPosition.Bot;
            // The panel is 20 rows high; in the channel order the clamping test shows, this colour
            // is opaque red, counted in the rightmost column.
            rule.phDrawElements[0].hBackPanel = new BackPanel { nBackHeight = 20, hBackColor = new Color4D(255, 255, 0, 0) };
            rule.phDrawElements[0].hCustomTexture.flgEnable = true;
            // The custom texture path names a file never written; labelling still has to draw the
            // panel without logging an exception.
            rule.phDrawElements[0].hCustomTexture.pszFilePath = Path.Combine(OutDir, "missing.png");
            WriteConfig(config);

            string output;
            Dictionary<string, Color32[]> result = Label(out output, AliceName, "pre_Alice_x_Nurse.preset");
            Assert.Equal(20, Enumerable.Range(0, 200).Count(y => result[AliceName][y * 138 + 137].r == 255 && result[AliceName][y * 138 + 137].g == 0));
            Assert.Equal(100, result[AliceName].Count(c => c.b == 255 && c.r == 0));
            Assert.Equal(new[] { 11, 27 }, Bands(result["pre_Alice_x_Nurse.preset"]));
        }

        [Fact]
        public void InactivePluginLeavesTheThumbnailsUntouched()
        {
            PresetLablerConfig config = new PresetLablerConfig();
            config.SetDefault();
            // When disabled, every pixel keeps red 160 and the type icon stays at unit scale and
            // zero position.
            config.hPlugin.flgEnable = false;
            WriteConfig(config);
            string output;
            Assert.All(Label(out output, AliceName)[AliceName], c => Assert.Equal(160, c.r));
            Assert.Contains("TypeIcon scale (1.0, 1.0, 1.0) position (0.0, 0.0, 0.0)", output);
        }

        [Theory]
        [InlineData("20261210123456", "2026/12/10 12:34:56")]
        [InlineData("2026121012345", "2026121012345")]
        [InlineData("2026121012345a", "2026121012345a")]
        public void DateTagOfFourteenDigitsIsFormatted(string tag, string expected)
        {
            // Only exactly 14 digits are formatted; 13 digits or a letter leave the tag as it is.
            Assert.Equal(expected, new DateFormat().ConvertFormat(tag));
        }

        [Theory]
        [InlineData("pre_Alice_1_Maid", true)]
        [InlineData("pre_Alice_1_Nurse", false)]
        public void RuleMatchesOnlyWhenEveryKeywordStands(string preset, bool expected)
        {
            Assert.Equal(expected, new Rule { ppszKeywords = new[] { "Alice", "Maid" } }.IsTarget(preset));
        }

        [Fact]
        public void ColoursAreClampedIntoRange()
        {
            // Each channel is clamped to 0..255: 300 becomes 255, -5 becomes 0 and 999 becomes
            // 255.
            Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 128, 255), new Color4D(300, -5, 128, 999).DrawingColor);
        }
    }
}
