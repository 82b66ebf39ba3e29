/*
 * Scripts StudioHost sessions through Open and Run from Tests.Studio, using text commands such as
 * click, slider, rotate and frame. Each test checks the console text that Run returns, the
 * selected maid's fields, or both. The tests cover the face effect toggles, highlight removal,
 * blink stop, head lock with its eye modes and gizmos, section copy, paste and reset across maids,
 * and eye scale. Gizmo and Y reduce a gizmo's visibility and a transform's yaw to plain values the
 * asserts can compare.
 */
using UnityEngine;
using Xunit;
using Example;
using static Tests.Studio;

namespace Tests
{
    public class EffectTests
    {
        /// <summary>
        /// Looks only among the direct children of the IKManager's GameObject, by exact name, and
        /// gives null when none matches, so reading Visible on a missing gizmo throws.
        /// </summary>
        static GizmoRenderTarget Gizmo(StudioHost host, string name)
        {
            Transform t = host.SelectedMaid.GetComponent<IKManager>().transform.Find(name);
            return t == null ? null : t.GetComponent<GizmoRenderTarget>();
        }

        /// <summary>
        /// Rounds the local yaw to two decimals and folds 360 into 0, so a yaw of -10° reads 350
        /// and 359.999 reads 0.
        /// </summary>
        static float Y(Transform t) { return (float)System.Math.Round(t.localRotation.eulerAngles.y, 2) % 360f; }

        [Fact]
        public void EffectTogglesCallTheFaceWindowAndFaceDirectionShowsItsSliders()
        {
            StudioHost host = Open("click 効果", "frame");
            // Each printed value is the box's state after its click: the two effects start
            // unticked and face-to-camera starts ticked, as FaceWindow creates them.
            string output = Run(host, "click 頬染め1", "click 口を開ける", "click カメラへ顔を向ける", "frame");
            Assert.Contains("[FaceWindow] OnClickCheckBoxAddOption 頬染め1 = True", output);
            Assert.Contains("[FaceWindow] OnClickCheckBox 口を開ける = True", output);
            Assert.Contains("[FaceWindow] OnClickCheckBox カメラへ顔を向ける = False", output);
            output = Run(host, "slider 1 0.5", "frame");
            Assert.Contains("Label 顔向き左右", output);
            Assert.Contains("Label 顔向き上下", output);
            // FaceToX's slider is built outside WindowPartsFaceMorph, so it has no face_window and
            // keeps 0.5 in its own field rather than in a blend value.
            Assert.Equal(0.5f, host.hFaceWindow.SliderFaceToX.SliderAndInput[0].Object.value);
        }

        [Fact]
        public void HighlightRemovalKeepsAndPutsBackTheMenus()
        {
            StudioHost host = Open("click 効果", "frame");
            Maid alice = host.SelectedMaid;
            // The first click switches both highlight parts to _i_skinhi002.menu and reloads the
            // parts; the second click must put back the names the maid had before.
            Assert.Contains("AllProcPropSeqStart eye_hi=_i_skinhi002.menu eye_hi_r=_i_skinhi002.menu", Run(host, "click ハイライト消去", "frame"));
            Run(host, "click ハイライト消去", "frame");
            Assert.Equal("_i_skinhi001.menu", alice.GetProp(MPN.eye_hi).strFileName);
            Assert.Equal("_i_skinhi001_r.menu", alice.GetProp(MPN.eye_hi_r).strFileName);
        }

        [Fact]
        public void BlinkStopsOnceTheEyesAreOpen()
        {
            StudioHost host = Open("click 効果", "frame");
            Maid alice = host.SelectedMaid;
            // With the eyes half shut the stop is held back, so two frames leave
            // MabatakiUpdateStop false; it becomes true only on a frame after EyeMabataki reaches
            // 0.
            alice.body0.Face.morph.EyeMabataki = 0.5f;
            Run(host, "click まばたき停止", "frame", "frame");
            Assert.False(alice.MabatakiUpdateStop);
            alice.body0.Face.morph.EyeMabataki = 0f;
            Run(host, "frame");
            Assert.True(alice.MabatakiUpdateStop);
            Run(host, "click まばたき停止", "frame", "frame");
            Assert.False(alice.MabatakiUpdateStop);
        }

        [Fact]
        public void SectionCopyPasteAndResetCarryTheEffectsOntoAnotherMaid()
        {
            // Ticks blush, highlight removal and blink stop on the first maid, copies the section
            // with C, then selects the second maid with ▶.
            StudioHost host = Open("click 効果", "frame", "click 頬染め1", "click ハイライト消去", "click まばたき停止", "frame", "click C", "frame", "click ▶", "frame");
            Maid beth = host.SelectedMaid;
            Run(host, "click P", "frame", "frame");
            Assert.Equal("_i_skinhi002.menu", beth.GetProp(MPN.eye_hi).strFileName);
            Assert.True(beth.MabatakiUpdateStop);
            // Reset undoes the pasted effects on the second maid, down to the blush toggle that is
            // drawn on the next frame.
            Run(host, "click R", "frame", "frame");
            Assert.Equal("_i_skinhi001.menu", beth.GetProp(MPN.eye_hi).strFileName);
            Assert.False(beth.MabatakiUpdateStop);
            Assert.Contains("Toggle 頬染め1 = False", Run(host, "frame"));
        }

        [Fact]
        public void HeadLockSynchronizesTheRightEyeWithTheDraggedLeftEye()
        {
            StudioHost host = Open("click 効果", "frame", "click 頭部ロック", "frame");
            Maid alice = host.SelectedMaid;
            Assert.True(alice.body0.boLockHeadAndEye);
            Assert.True(GameObject.Find("PoseEditWindow").GetComponent<PoseEditWindow>().CheckbtnUse.check);
            // The left eye is turned 10° in yaw under 同期, so the right eye mirrors it to -10°,
            // which reads as 350.
            Run(host, "click 左眼", "frame", "click 同期", "frame", "rotate Bip01_Head_EyeL 0 10 0", "frame");
            Assert.Equal(350f, Y(alice.body0.trsEyeR));
            // The head gizmo starts hidden, as IKManager.Init leaves it, and accepts a rotation
            // only after the 頭 button.
            Assert.Contains("gizmo Head is hidden", Run(host, "rotate Head 0 30 0"));
            Assert.Contains("rotated Head", Run(host, "click 頭", "frame", "rotate Head 0 30 0"));
            Run(host, "frame");
            Assert.Equal(30f, Y(alice.body0.trsHead));
        }

        [Theory]
        [InlineData("固定", 0f, 0f)]
        [InlineData("同期", 10f, 350f)]
        [InlineData("反転", 10f, 10f)]
        [InlineData("独立", 10f, 0f)]
        public void EachEyeModeTurnsTheEyesFromTheStartingPose(string mode, float left, float right)
        {
            // Eye follow is unticked first so the eyes hold the pose set by hand; after one frame
            // 固定 zeroes both eyes, 同期 mirrors, 反転 copies and 独立 leaves the right eye at 0.
            StudioHost host = Open("click 効果", "frame", "click 視線追従", "click 頭部ロック", "frame", "click " + mode, "frame");
            Maid alice = host.SelectedMaid;
            alice.body0.trsEyeL.localRotation = Quaternion.Euler(0f, 10f, 0f);
            Run(host, "frame");
            Assert.Equal(left, Y(alice.body0.trsEyeL));
            Assert.Equal(right, Y(alice.body0.trsEyeR));
        }

        [Fact]
        public void AutomaticModeTurnsTheEyesToTheLookTargetWhileEyeFollowIsTicked()
        {
            // Eye follow is left ticked, so turning the head 30° and running three frames turns
            // the left eye the other way, into 300..359, and the right eye into 1..60.
            StudioHost host = Open("click 効果", "frame", "click 頭部ロック", "frame", "click 頭", "frame", "rotate Head 0 30 0", "frame 3");
            Maid alice = host.SelectedMaid;
            float turned = Y(alice.body0.trsEyeL);
            Assert.InRange(turned, 300f, 359f);
            Assert.InRange(Y(alice.body0.trsEyeR), 1f, 60f);
            // Unticking eye follow clears boEyeToCam through FaceWindow.OnClickCheckBox; over
            // twenty frames the left eye's yaw must rise by at least 1° and stay below 359.
            Run(host, "click 視線追従", "frame", "frame 20");
            Assert.False(alice.body0.boEyeToCam);
            Assert.InRange(Y(alice.body0.trsEyeL), turned + 1f, 359f);
        }

        [Fact]
        public void AutomaticModeTurnsTheEyesByTheYorime()
        {
            StudioHost host = Open("click 効果", "frame", "click 視線追従", "click 頭部ロック", "frame");
            // With eye follow off, a yorime of 5 turns both eyes to 5° of yaw within one frame.
            host.SelectedMaid.body0.m_editYorime = 5f;
            Run(host, "frame");
            Assert.Equal(5f, Y(host.SelectedMaid.body0.trsEyeL));
            Assert.Equal(5f, Y(host.SelectedMaid.body0.trsEyeR));
        }

        [Theory]
        [InlineData("同期", true, false)]
        [InlineData("反転", true, false)]
        [InlineData("独立", false, true)]
        [InlineData("固定", false, false)]
        public void RightEyeGizmoShowsByTheMode(string mode, bool left, bool right)
        {
            // 右眼 is clicked before the mode, so only the mode decides visibility: the mirrored
            // modes show the left gizmo, 独立 shows the right one, and 固定 shows neither.
            StudioHost host = Open("click 効果", "frame", "click 頭部ロック", "frame", "click 右眼", "click " + mode, "frame");
            Assert.Equal(left, Gizmo(host, "Bip01_Head_EyeL").Visible);
            Assert.Equal(right, Gizmo(host, "Bip01_Head_EyeR").Visible);
        }

        [Fact]
        public void EyeGizmoToggleTakesTheFirstClickAfterComingBackToTheMaid()
        {
            StudioHost host = Open("click 効果", "frame", "click 頭部ロック", "frame", "click 独立", "click 左眼", "frame", "click ▶", "frame");
            // After leaving this maid and coming back with ◀, the first 右眼 click must already show
            // the right gizmo, and the left gizmo must stay shown.
            Run(host, "click ◀", "click 右眼", "frame", "frame");
            Assert.True(Gizmo(host, "Bip01_Head_EyeR").Visible);
            Assert.True(Gizmo(host, "Bip01_Head_EyeL").Visible);
        }

        [Fact]
        public void HeadLockCopyPasteAndResetKeepTheBlinkFlag()
        {
            // The head-lock section with 同期 is copied from the first maid, and the second maid
            // ticks blink stop before the paste and the reset.
            StudioHost host = Open("click 効果", "frame", "click 頭部ロック", "frame", "click 同期", "frame", "click C 2", "frame", "click ▶", "frame", "click まばたき停止", "frame");
            Maid beth = host.SelectedMaid;
            Assert.Contains("Toggle 同期 = True", Run(host, "click P 2", "frame", "frame"));
            Assert.True(beth.body0.boLockHeadAndEye);
            Run(host, "click R 2", "frame", "frame");
            Assert.False(beth.body0.boLockHeadAndEye);
            // Resetting the head-lock section leaves the blink flag that the effect section set.
            Assert.True(beth.MabatakiUpdateStop);
        }

        [Fact]
        public void EyeScaleSetsBothEyesUntilUnsynchronized()
        {
            StudioHost host = Open("click 効果", "frame", "slider 1 0.5", "frame", "frame");
            Maid alice = host.SelectedMaid;
            // The scale slider sets y and z and leaves x at 1; while the eyes are synchronized,
            // both take the value.
            Assert.Equal(new Vector3(1f, 0.5f, 0.5f), alice.body0.trsEyeL.localScale);
            Assert.Equal(new Vector3(1f, 0.5f, 0.5f), alice.body0.trsEyeR.localScale);
            // Once unsynchronized, slider 2 scales only the left eye.
            Run(host, "click 瞳スケール左右同期", "frame", "slider 2 0.8", "frame", "frame");
            Assert.Equal(new Vector3(1f, 0.8f, 0.8f), alice.body0.trsEyeL.localScale);
            Assert.Equal(new Vector3(1f, 0.5f, 0.5f), alice.body0.trsEyeR.localScale);
            // Pasting section 3 into section 4 gives the left eye 0.5, the right eye's value, and
            // resetting section 4 returns it to one.
            Run(host, "click C 3", "frame", "click P 4", "frame", "frame");
            Assert.Equal(new Vector3(1f, 0.5f, 0.5f), alice.body0.trsEyeL.localScale);
            Run(host, "click R 4", "frame", "frame");
            Assert.Equal(Vector3.one, alice.body0.trsEyeL.localScale);
            // With the left eye's transform gone, slider 1 must still scale the right eye without
            // throwing.
            alice.body0.trsEyeL = null;
            Run(host, "slider 1 0.5", "frame", "frame");
            Assert.Equal(new Vector3(1f, 0.5f, 0.5f), alice.body0.trsEyeR.localScale);
        }
    }
}
