/*
 * Checks the main window: where and when it shows, the gear button that toggles it only in photo
 * mode, the settings XML written on leaving photo mode and read back on entering, the hotkey and
 * its modifiers, and stepping through maids. The assembly attribute turns off parallel runs
 * because the tests share Console.Out, Input.KeysHeld, the game singleton and the files under Dir.
 */
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using UnityEngine;
using Xunit;
using Example;
using COM3D2.StudioExFaceManager.Plugin;
using static Tests.Studio;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class WindowTests
    {
        [Fact]
        public void StartShowsTheWindowWithItsButtons()
        {
            string output = Run(Open(), "frame");
            foreach (string line in new[] { "Window \"StudioEx Face Manager Plugin\" (x:1510, y:20", "Button ◀", "Button ▶", "Label Alice", "Button × [2]", "Button 目設定", "Button 眉設定", "Button 口設定", "Button 効果", "Button Mod", "Button ファイル" })
            {
                Assert.Contains(line, output);
            }
        }

        [Fact]
        public void GearButtonTogglesTheWindowOnlyInPhotoMode()
        {
            File.Delete(ConfigPath);
            StudioHost host = new StudioHost();
            Assert.Contains("no gear button", Run(host, "gear"));
            string output = Run(host, "scene SceneTitle", "gear", "frame");
            // In the title scene the gear click shows nothing and its frame stays black.
            Assert.Contains("gear frame color RGBA(0.000, 0.000, 0.000, 1.000)", output);
            Assert.DoesNotContain("Window", output);
            Assert.Equal(32, GameObject.Find("StudioExFaceManager").GetComponent<GearMenu.GearButton>().hIcon.width);

            output = Run(host, "scene ScenePhotoMode", "gear", "frame");
            // In photo mode the same click shows the window and colours the frame; a second click
            // turns both back.
            Assert.Contains("gear frame color RGBA(0.600, 0.000, 1.000, 1.000)", output);
            Assert.Contains("Window \"StudioEx Face Manager Plugin\"", output);
            output = Run(host, "gear", "frame");
            Assert.Contains("gear frame color RGBA(0.000, 0.000, 0.000, 1.000)", output);
            Assert.DoesNotContain("Window", output);
        }

        [Fact]
        public void SettingsFileIsWrittenOnHideAndReadBackWhenEdited()
        {
            StudioHost host = Open();
            // × hides the window and leaving photo mode writes the config, so ShowPanel is false
            // while the position, the panel side and the Ctrl+T key keep their defaults.
            Run(host, "click ×", "frame", "scene SceneTitle");
            XElement config = XElement.Load(ConfigPath);
            Assert.Equal("false", (string)config.Element("ShowPanel"));
            Assert.Equal("1510,20", (string)config.Element("PanelPosition"));
            Assert.Equal("true", (string)config.Element("LoadPanelOnLeft"));
            Assert.Equal("T", (string)config.Element("ShowWindowKey").Element("Code"));

            config.Element("ShowPanel").Value = "true";
            config.Element("PanelPosition").Value = "100,200";
            config.Element("ShowWindowKey").Element("Code").Value = "F";
            config.Element("ShowWindowKey").Element("Ctrl").Value = "false";
            config.Element("ShowWindowKey").Element("Shift").Value = "true";
            config.Save(ConfigPath);
            // The edited file is read on entering photo mode: the window sits at 100,200, and
            // Shift+F, now the hotkey, hides it.
            Assert.Contains("Window \"StudioEx Face Manager Plugin\" (x:100, y:200", Run(host, "scene ScenePhotoMode", "frame"));
            Assert.DoesNotContain("Window", Run(host, "keys LeftShift F", "frame"));

            Run(host, "scene SceneTitle");
            File.WriteAllText(ConfigPath, "<broken");
            // Unparsable XML is replaced by the defaults on the next round, so the position is
            // back to 1510,20.
            Run(host, "scene ScenePhotoMode", "scene SceneTitle");
            Assert.Equal("1510,20", (string)XElement.Load(ConfigPath).Element("PanelPosition"));
        }

        /// <summary>
        /// Text that doesn't parse as x,y, or a point too far right or down, falls back to 1510,20.
        /// </summary>
        [Theory]
        [InlineData("100,200", 100, 200)]
        [InlineData("abc", 1510, 20)]
        [InlineData("5000,10", 1510, 20)]
        [InlineData("10,1050", 1510, 20)]
        public void WindowPositionFallsBackToTheDefaultPlace(string position, float x, float y)
        {
            PluginManager manager = new PluginManager();
            manager.SetInitWndPos(position);
            Assert.Equal(new Vector2(x, y), new Vector2(manager.RectPanel.x, manager.RectPanel.y));
        }

        [Fact]
        public void HotkeyTogglesOnceWhileHeldAndNeedsItsModifier()
        {
            File.Delete(ConfigPath);
            StudioHost host = new StudioHost();
            Run(host, "scene ScenePhotoMode");
            // Holding Ctrl+T over three frames toggles only once, showing the window; T alone then
            // changes nothing, and right Ctrl also counts.
            Assert.Contains("Window", Run(host, "keys LeftControl T", "frame 3"));
            Assert.Contains("Window", Run(host, "keys T", "frame"));
            Assert.DoesNotContain("Window", Run(host, "keys RightControl T", "frame"));
        }

        [Theory]
        [InlineData(true, KeyCode.T, KeyCode.LeftControl)]
        [InlineData(true, KeyCode.T, KeyCode.RightControl)]
        [InlineData(false, KeyCode.T)]
        [InlineData(false, KeyCode.T, KeyCode.LeftControl, KeyCode.LeftShift)]
        [InlineData(false, KeyCode.T, KeyCode.LeftControl, KeyCode.RightAlt)]
        [InlineData(false, KeyCode.LeftControl)]
        public void KeyConfigWantsItsModifiersDownAndTheOthersUp(bool expected, params KeyCode[] held)
        {
            // KeysHeld is shared static state, so it is cleared before and after.
            Input.KeysHeld.Clear();
            Input.KeysHeld.UnionWith(held);
            // Ctrl is required and Shift and Alt must be up: either Ctrl with T passes, while T
            // alone, an extra Shift or Alt, or Ctrl without T fails.
            Assert.Equal(expected, new KeyConfig(KeyCode.T, true, false, false).CheckKeyDown());
            Input.KeysHeld.Clear();
        }

        [Fact]
        public void ArrowsStepThroughTheMaidsAndWrap()
        {
            StudioHost host = Open();
            Assert.Contains("Label Beth", Run(host, "click ▶", "frame"));
            Assert.Equal("Beth", host.SelectedMaid.status.lastName);
            Assert.Contains("Label Alice", Run(host, "click ▶", "frame"));
            Assert.Contains("Label Beth", Run(host, "click ◀", "frame"));
            Run(host, "maid add Carol", "frame");
            // Adding a third maid widens the cycle, so ▶ reaches her before wrapping.
            Assert.Contains("Label Carol", Run(host, "click ▶", "frame"));
            Assert.Contains("Label Alice", Run(host, "click ▶", "frame"));
        }

        [Fact]
        public void NameShowsNoMaidOrAManSelected()
        {
            File.Delete(ConfigPath);
            StudioHost host = new StudioHost();
            // With no maid selected, the name label shows ---.
            Assert.Contains("Label ---", Run(host, "scene ScenePhotoMode", "keys LeftControl T", "frame"));

            Maid man = new GameObject("Man").AddComponent<Maid>();
            man.status.guid = "man";
            host.hPlacement.AddMaid(man);
            // SetSelectMaid is non-public, so reflection selects the man directly.
            typeof(PlacementWindow).GetMethod("SetSelectMaid", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host.hPlacement, new object[] { man });
            Assert.Contains("Label 男を選択中", Run(host, "frame", "frame"));
        }
    }
}
