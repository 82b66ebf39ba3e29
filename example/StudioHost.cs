using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityInjector;
using COM3D2.StudioExFaceManager.Plugin;

namespace Example
{
    // ゲームの代わり: スタジオのシーンを作り、UnityInjector のようにプラグインを付け、
    // コマンドをキー・クリック・フレームに変える
    public class StudioHost
    {
        /// <summary>
        /// Carries both plugins; Frame calls Update, LateUpdate and OnGUI only on the components of
        /// this object.
        /// </summary>
        public readonly GameObject hPluginObject;
        /// <summary>
        /// The selected maid is read through its mgr, and maids are registered and unregistered
        /// here as they are added and removed.
        /// </summary>
        public readonly PlacementWindow hPlacement;
        public readonly FaceWindow hFaceWindow;
        /// <summary>
        /// Its SavedData, keyed by the face manager's Name, is what Saved reads.
        /// </summary>
        public readonly StudioEx.CoPluginManager hStudioEx;

        public StudioHost()
        {
            // 前のシーンを片付ける
            foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>()) UnityEngine.Object.Destroy(go);

            // Must come before the windows and maids, because AddMaid reads
            // GameMain.Instance.CharacterMgr.
            GameMain.Instance = new GameMain();
            GameMain.Instance.ThumCamera = new GameObject("ThumCamera");
            GameMain.Instance.ThumCamera.AddComponent<Camera>();
            GameMain.Instance.ThumCamera.AddComponent<ThumShot>();
            // The face and placement windows must exist before the first AddMaid, which reads this
            // window's eye-to-camera checkbox and registers the maid with hPlacement.
            hFaceWindow = new GameObject("FaceWindow").AddComponent<FaceWindow>();
            new GameObject("PoseEditWindow").AddComponent<PoseEditWindow>();
            hPlacement = new GameObject("PlacementWindow").AddComponent<PlacementWindow>();
            // Alice gets two extra shape keys; Beth gets no extra key and, through the "-" prefix,
            // loses "toothoff" if one of the standard key lists holds it.
            AddMaid("Alice", "mod_a", "mod_b");
            AddMaid("Beth", "-toothoff");

            hPluginObject = new GameObject("UnityInjector");
            // hStudioEx is assigned inside the array initializer, so the field and the array hold
            // the same component.
            PluginBase[] plugins = { hPluginObject.AddComponent<StudioExFaceManager>(), hStudioEx = hPluginObject.AddComponent<StudioEx.CoPluginManager>() };
            // All Awake calls finish before any Start, and both run after the scene and maids
            // exist.
            foreach (PluginBase p in plugins) Call(p, "Awake");
            foreach (PluginBase p in plugins) Call(p, "Start");
        }

        /// <summary>
        /// Can be null when nothing is selected; PrintMaid and Rotate check for that.
        /// </summary>
        public Maid SelectedMaid { get { return hPlacement.mgr.select_maid; } }

        // 顔のシェイプキー（"-キー" は持たないキー）・骨・ハイライトを持つメイドを配置する
        public Maid AddMaid(string name, params string[] keys)
        {
            CharacterMgr chara = GameMain.Instance.CharacterMgr;
            GameObject go = new GameObject(name);
            Maid maid = go.AddComponent<Maid>();
            // A new guid for every maid, so two maids with the same name still differ; PrintMaid
            // shows it.
            maid.status.guid = Guid.NewGuid().ToString();
            maid.status.lastName = name;
            // The x position is whatever GetMaidCount reports before this maid takes a slot.
            go.transform.localPosition = new Vector3(chara.GetMaidCount(), 0f, 0f);

            // The order is eyes, brows, mouths, extra face parameters, outside parameters, then
            // the caller's keys without a "-" prefix. A key's position in this list becomes its
            // morph index.
            List<string> names = FaceManager.FaceParamEyes.Concat(FaceManager.FaceParamBrows).Concat(FaceManager.FaceParamMouths)
                .Concat(FaceManager.ExFaceParamAll).Concat(FaceManager.OutsideParams).Concat(keys.Where(k => !k.StartsWith("-"))).ToList();
            // Removes every entry k for which "-k" was passed. For example, AddMaid("Beth",
            // "-toothoff") drops "toothoff" wherever it appears and never adds "-toothoff" itself.
            names.RemoveAll(k => keys.Contains("-" + k));
            // Maps each name to its list position; PrintMaid sorts by this number and uses it to
            // index the blend array.
            for (int i = 0; i < names.Count; i++) maid.body0.Face.morph.hash[names[i]] = i;
            // One float per shape key, all starting at zero, stored under the setting name of
            // PhotoFaceData.Get(10).
            maid.body0.Face.morph.dicBlendSet[PhotoFaceData.Get(10).setting_name] = new float[names.Count];

            maid.body0.m_Bones = new GameObject("Offset");
            // Heights chain through parents: Bip01 at 0.9 plus the head's 0.6 puts the head at
            // 1.5. The eyes then sit at 1.57, the same height as LookTarget, which is placed 1.0
            // forward under Offset rather than under the head.
            Transform root = Bone("Bip01", maid.body0.m_Bones.transform, 0f, 0.9f, 0f);
            maid.body0.trsHead = Bone("Bip01 Head", root, 0f, 0.6f, 0f);
            Bone("Bip01 HeadNub", maid.body0.trsHead, 0f, 0.2f, 0f);
            maid.body0.trsEyeL = Bone("Eye_L", maid.body0.trsHead, 0.03f, 0.07f, 0.09f);
            maid.body0.trsEyeR = Bone("Eye_R", maid.body0.trsHead, -0.03f, 0.07f, 0.09f);
            maid.body0.trsLookTarget = Bone("LookTarget", maid.body0.m_Bones.transform, 0f, 1.57f, 1.0f);
            // Attached with worldPositionStays false, so the bone offsets stay local and move with
            // the maid's x position.
            maid.body0.m_Bones.transform.SetParent(go.transform, false);
            // Init runs only after the bones and the head and eye transforms are assigned.
            go.AddComponent<IKManager>().Init(maid);

            // PrintMaid reports the file names of these two eye-highlight props.
            maid.SetProp(MPN.eye_hi, "_i_skinhi001.menu", 0, false, false);
            maid.SetProp(MPN.eye_hi_r, "_i_skinhi001_r.menu", 0, false, false);
            // Copies the checkbox state at creation time, so a maid added later follows the
            // checkbox as it is then.
            maid.body0.boEyeToCam = hFaceWindow.CheckBoxEyeToCamera.check;
            maid.body0.boChkEye = true;

            // Reuses the first slot that RemoveMaid left null. For example, slots [Alice, null]
            // put the new maid at index 1; with no null slot, it is appended.
            int slot = chara.MaidSlots.IndexOf(null);
            if (slot < 0) chara.MaidSlots.Add(maid); else chara.MaidSlots[slot] = maid;
            hPlacement.AddMaid(maid);
            return maid;
        }

        /// <summary>
        /// Creates a named child at a local offset from its parent; worldPositionStays false keeps
        /// the given position local.
        /// </summary>
        static Transform Bone(string name, Transform parent, float x, float y, float z)
        {
            Transform t = new GameObject(name).transform;
            t.SetParent(parent, false);
            t.localPosition = new Vector3(x, y, z);
            return t;
        }

        // 1行のコマンドを実行する
        public void Run(string line)
        {
            // Splits on spaces with empty entries dropped, so repeated spaces are harmless and a
            // blank line does nothing.
            string[] args = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (args.Length == 0) return;
            switch (args[0])
            {
                case "scene":
                    SceneManager.LoadScene(args[1]);
                    Console.WriteLine("scene " + args[1] + " loaded");
                    break;
                case "keys":
                    // Names must match KeyCode members exactly, because Enum.Parse is
                    // case-sensitive here; an unknown name throws. The keys stay held through
                    // every frame of the next Frame call.
                    foreach (string key in args.Skip(1)) Input.KeysHeld.Add((KeyCode)Enum.Parse(typeof(KeyCode), key));
                    break;
                case "click":
                    // Queues a click on the Nth control whose text is args[1], with N defaulting
                    // to 1. Because args come from splitting on spaces, only texts without spaces
                    // can be clicked.
                    GUI.PendingClicks.Add(new KeyValuePair<string, int>(args[1], args.Length > 2 ? int.Parse(args[2]) : 1));
                    break;
                case "slider":
                    // The index is 1-based in the order sliders are drawn within a frame.
                    GUI.PendingSliders[int.Parse(args[1])] = float.Parse(args[2]);
                    break;
                case "text":
                    // Rejoins the remaining words with single spaces, so runs of spaces collapse;
                    // with no words the field is set to an empty string.
                    GUI.PendingTexts[int.Parse(args[1])] = args.Length > 2 ? string.Join(" ", args.Skip(2)) : string.Empty;
                    break;
                case "frame":
                    Frame(args.Length > 1 ? int.Parse(args[1]) : 1);
                    break;
                case "gear":
                    // Looks the button up by GameObject name and reports its hFrameColor after the
                    // click.
                    GameObject button = GameObject.Find("StudioExFaceManager");
                    if (button == null) { Console.WriteLine("no gear button"); break; }
                    button.GetComponent<GearMenu.GearButton>().Click();
                    Console.WriteLine("gear frame color " + button.GetComponent<GearMenu.GearButton>().hFrameColor);
                    break;
                case "maid":
                    // "maid add NAME" takes no extra shape keys. Any other form, including a bare
                    // "maid", prints the selected maid.
                    if (args.Length > 2 && args[1] == "add") AddMaid(args[2]);
                    else if (args.Length > 2 && args[1] == "remove") RemoveMaid(args[2]);
                    else PrintMaid(SelectedMaid);
                    break;
                case "rotate":
                    Rotate(args[1], float.Parse(args[2]), float.Parse(args[3]), float.Parse(args[4]));
                    break;
                case "studioex":
                    // Compares array references, not contents: output appears only when a
                    // different array object, or none, is stored after the call.
                    XElement[] before = Saved();
                    hStudioEx.Call(args[1]);
                    if (Saved() != before) foreach (XElement e in Saved()) Console.WriteLine(e);
                    break;
                case "presets":
                    Presets(args[1], args.Skip(2).ToArray());
                    break;
                default:
                    Console.WriteLine("unknown command: " + line);
                    break;
            }
        }

        /// <summary>
        /// Returns null when nothing is stored under the face manager's Name.
        /// </summary>
        XElement[] Saved()
        {
            XElement[] data;
            return hStudioEx.SavedData.TryGetValue(hPluginObject.GetComponent<StudioExFaceManager>().Name, out data) ? data : null;
        }

        // Update, LateUpdate, OnGUI を回し、最後のフレームで描かれたものを表示する
        public void Frame(int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Clears the drawn lines and control counters, so only the last frame's output is
                // printed at the end.
                GUI.BeginFrame();
                // Each phase runs on every component before the next phase starts: all Update
                // calls, then all LateUpdate calls, then all OnGUI calls.
                foreach (string method in new[] { "Update", "LateUpdate", "OnGUI" })
                {
                    foreach (MonoBehaviour mb in hPluginObject.GetComponents<MonoBehaviour>()) Call(mb, method);
                }
                // Clicks that no control consumed in this frame are reported and dropped. Slider
                // and text values are dropped silently, so queued input reaches only the first
                // frame of "frame N".
                foreach (KeyValuePair<string, int> click in GUI.PendingClicks) Console.WriteLine("no control to click: {0} {1}", click.Key, click.Value);
                GUI.PendingClicks.Clear();
                GUI.PendingSliders.Clear();
                GUI.PendingTexts.Clear();
            }
            // Held keys are cleared once, after all frames, so they last through every frame of
            // this call.
            Input.KeysHeld.Clear();
            // With a count of 0 no frame runs, and the lines from the previous frame are printed
            // again.
            foreach (string drawn in GUI.Drawn) Console.WriteLine(drawn);
        }

        static void Call(MonoBehaviour mb, string method)
        {
            // Finds only a public method with no parameters; when there is none, nothing is
            // called.
            MethodInfo m = mb.GetType().GetMethod(method, Type.EmptyTypes);
            try
            {
                if (m != null) m.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                // An exception thrown inside the called method is printed and swallowed, so the
                // remaining components and phases still run.
                Console.WriteLine("[Exception] " + e.InnerException);
            }
        }

        void RemoveMaid(string name)
        {
            CharacterMgr chara = GameMain.Instance.CharacterMgr;
            // Matches by last name, taking the first slot that matches, so only one of several
            // maids with the same name is removed.
            int slot = chara.MaidSlots.FindIndex(m => m != null && m.status.lastName == name);
            if (slot < 0) { Console.WriteLine("no maid " + name); return; }
            // The maid is unregistered from placement before its GameObject is destroyed.
            hPlacement.RemoveMaid(chara.MaidSlots[slot]);
            UnityEngine.Object.Destroy(chara.MaidSlots[slot].gameObject);
            // The slot is kept as null rather than removed, so AddMaid can fill it later.
            chara.MaidSlots[slot] = null;
        }

        void PrintMaid(Maid maid)
        {
            if (maid == null) { Console.WriteLine("no maid selected"); return; }
            TMorph morph = maid.body0.Face.morph;
            float[] values = morph.dicBlendSet[PhotoFaceData.Get(10).setting_name];
            Console.WriteLine("maid {0} ({1})", maid.status.lastName, maid.status.guid);
            // Keys are listed in morph-index order, each with its current blend value in G5
            // format.
            Console.WriteLine("  shape keys: " + string.Join(" ", morph.hash.Keys.Cast<string>().OrderBy(k => (int)morph.hash[k]).Select(k => k + "=" + values[(int)morph.hash[k]].ToString("G5"))));
            Console.WriteLine("  head {0} eyeL {1} eyeR {2}", maid.body0.trsHead.localRotation.eulerAngles, maid.body0.trsEyeL.localRotation.eulerAngles, maid.body0.trsEyeR.localRotation.eulerAngles);
            Console.WriteLine("  eye scale L {0} R {1}", maid.body0.trsEyeL.localScale, maid.body0.trsEyeR.localScale);
            Console.WriteLine("  boLockHeadAndEye={0} MabatakiUpdateStop={1} eye_hi={2} eye_hi_r={3}", maid.body0.boLockHeadAndEye, maid.MabatakiUpdateStop, maid.GetProp(MPN.eye_hi).strFileName, maid.GetProp(MPN.eye_hi_r).strFileName);
        }

        // 表示中の回転ギズモをドラッグしたように、対象の回転を変える
        void Rotate(string name, float x, float y, float z)
        {
            // The name is looked up under the selected maid's IKManager transform; with no maid
            // selected, the lookup is skipped.
            Transform t = SelectedMaid == null ? null : SelectedMaid.GetComponent<IKManager>().transform.Find(name);
            GizmoRenderTarget gizmo = t == null ? null : t.GetComponent<GizmoRenderTarget>();
            // A missing bone, a bone without a gizmo and a hidden gizmo all give the same message.
            if (gizmo == null || !gizmo.Visible) { Console.WriteLine("gizmo " + name + " is hidden"); return; }
            // Sets the gizmo's target transform, not the gizmo's own transform, with Euler angles
            // in degrees.
            gizmo.target_trans.localRotation = Quaternion.Euler(x, y, z);
            // The angles are printed back in 0..360, so rotating to -30 prints 330.
            Console.WriteLine("rotated {0} to {1}", name, gizmo.target_trans.localRotation.eulerAngles);
        }

        // プリセット一覧のボタンを並べ、パッチされたゲームと同じく PresetLabeler を呼ぶ
        public void Presets(string outdir, string[] names)
        {
            GameObject grid = new GameObject("Grid");
            foreach (string name in names)
            {
                GameObject child = new GameObject(name);
                child.transform.SetParent(grid.transform, false);
                // Each entry gets a 138x200 texture filled with 27600 identical grey pixels.
                Texture2D tex = new Texture2D(138, 200);
                tex.SetPixels32(Enumerable.Repeat(new Color32(160, 160, 160, 255), 138 * 200).ToArray());
                child.AddComponent<UITexture>().mainTexture = tex;
                // Each entry gets an empty TypeIcon child, whose scale and position are printed
                // after the labeler runs.
                new GameObject("TypeIcon").transform.SetParent(child.transform, false);
            }
            // The grid and its scroll view are passed together with a new PresetCtrl, in the same
            // way the patched game calls the labeler.
            COM3D2.PresetLabeler.Managed.PresetLabeler.PostCalledOnAdjustTargetPosition(new GameObject("PresetCtrl").AddComponent<PresetCtrl>(), grid, grid.AddComponent<UIScrollView>());

            // Succeeds even when the folder already exists.
            Directory.CreateDirectory(outdir);
            foreach (Transform child in grid.transform)
            {
                string path = Path.Combine(outdir, child.name + ".png");
                // Saves the texture as it is after the labeler ran, so whatever it drew or swapped
                // in is what ends up in the PNG.
                File.WriteAllBytes(path, ((Texture2D)child.GetComponent<UITexture>().mainTexture).EncodeToPNG());
                Transform icon = child.Find("TypeIcon");
                Console.WriteLine("{0}: TypeIcon scale {1} position {2}", path, icon.localScale, icon.localPosition);
            }
            // The grid is destroyed so the next presets command starts with an empty one.
            UnityEngine.Object.Destroy(grid);
        }
    }
}
