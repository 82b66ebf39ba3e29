/*
 * Drives the face window's sections through Open and Run and checks both the printed window and
 * the morph values Blend reads. Slider numbers count within the open section; C, P and R copy,
 * paste and reset the section's values, and the copy is kept per section.
 */
using System.Linq;
using Xunit;
using Example;
using static Tests.Studio;

namespace Tests
{
    public class SliderTests
    {
        [Fact]
        public void EyeSlidersMoveTheFaceWindowAndTheMaidsBlendValues()
        {
            StudioHost host = Open("click 目設定");
            string output = Run(host, "slider 1 0.5", "slider 7 0.25", "frame");
            // Carriage returns are stripped so the \n patterns match; the label above a slider
            // still shows 0 in the frame the slider moved and catches up one frame later.
            Assert.Contains("  Label ★両目を閉じる\n  Label 0\n  Slider #1 = 0.5", output.Replace("\r", ""));
            Assert.Contains("  Label ☆瞳を小さく\n  Label 0\n  Slider #7 = 0.25", output.Replace("\r", ""));
            Assert.Equal(0.5f, Blend(host.SelectedMaid, "eyeclose"));
            Assert.Equal(0.25f, Blend(host.SelectedMaid, "hitomis"));
            Assert.Contains("  Label ☆瞳を小さく\n  Label 0.25", Run(host, "frame").Replace("\r", ""));
        }

        [Fact]
        public void ExtendedKeyTheFaceLacksShowsNoSlider()
        {
            string output = Run(Open("click ▶", "click 口設定"), "frame").Replace("\r", "");
            Assert.Contains("  Label ☆舌出し\n  Label 0\n  Slider #", output);
            // A key the maid's face lacks gets -.- and a notice instead of a slider.
            Assert.Contains("  Label ☆歯を上げる\n  Label -.-\n  Label 　対応キーがありません。", output);
        }

        [Fact]
        public void ModListsOnlyTheKeysNoListNames()
        {
            StudioHost host = Open("click Mod");
            string output = Run(host, "slider 2 0.75", "frame");
            Assert.Contains("Label Count.2", output);
            Assert.Contains("Label mod_a", output);
            Assert.Contains("Label mod_b", output);
            // Exactly two slider lines, one per mod key, with none for list names.
            Assert.Equal(2, output.Split('\n').Count(l => l.StartsWith("  Slider")));
            Assert.Equal(0.75f, Blend(host.SelectedMaid, "mod_b"));
            Assert.Contains("Label 追加パラメータはありません", Run(host, "click ▶", "frame", "frame"));
        }

        [Fact]
        public void CopyPasteOntoAnotherMaidAndReset()
        {
            StudioHost host = Open("click 目設定", "frame", "slider 1 0.5", "slider 7 0.25", "frame", "click C", "frame", "click ▶", "frame");
            Maid beth = host.SelectedMaid;
            Run(host, "click P", "frame");
            Assert.Equal(0.25f, Blend(beth, "hitomis"));
            Assert.Equal(0.5f, Blend(beth, "eyeclose"));
            Run(host, "click R", "frame");
            Assert.Equal(0f, Blend(beth, "hitomis"));
            Assert.Equal(0f, Blend(beth, "eyeclose"));

            // The copy taken before R survives the reset, so P brings 0.5 back.
            Run(host, "click ◀", "click Mod", "frame", "slider 1 0.5", "frame", "click C", "frame", "click R", "frame");
            Assert.Equal(0f, Blend(host.SelectedMaid, "mod_a"));
            Run(host, "click P", "frame");
            Assert.Equal(0.5f, Blend(host.SelectedMaid, "mod_a"));
        }

        [Fact]
        public void PasteWithNothingCopiedInThatSectionChangesNothing()
        {
            // The copy comes from the untouched eye section; pasting in the mouth section leaves
            // slider 9's 0.5 alone.
            StudioHost host = Open("click 目設定", "frame", "click C", "frame", "click 口設定", "frame", "slider 9 0.5", "frame");
            Run(host, "click P", "frame");
            Assert.Equal(0.5f, Blend(host.SelectedMaid, "tangup"));
        }
    }
}
