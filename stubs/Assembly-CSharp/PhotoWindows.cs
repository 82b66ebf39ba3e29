// Stand-in for the game COM3D2's photo-mode windows (Assembly-CSharp): PlacementWindow,
// PhotoWindowManager, PoseEditWindow, IKManager with its gizmos, FaceWindow with its face-morph
// sliders and effect check boxes, and PhotoFaceData. Nothing is drawn: the state is kept, the
// face-morph sliders are the selected maid's blend values, and a check box that the game would
// apply to the face prints one line (視線追従 also sets the maid's boEyeToCam).
using System;
using System.Collections.Generic;
using UnityEngine;

public class WFCheckBox
{
    public string name;
    public bool check;

    public WFCheckBox(string name, bool check) { this.name = name; this.check = check; }
}

public class PhotoWindowManager
{
    internal Maid select_maid_;

    public Maid select_maid { get { return select_maid_; } }
}

public class PlacementWindow : MonoBehaviour
{
    public PhotoWindowManager mgr = new PhotoWindowManager();
    public WFCheckBox VisibleCheckButton = new WFCheckBox("Visible", true);
    public WindowPartsTransform PartsTransForm = new WindowPartsTransform();
    protected List<Maid> active_maid_list_ = new List<Maid>();

    public int GetActiveMaidCount() { return active_maid_list_.Count; }

    // 配置（ホストが呼ぶ）: 誰も選ばれていなければ選択する
    public void AddMaid(Maid maid)
    {
        active_maid_list_.Add(maid);
        GameObject.Find("FaceWindow").GetComponent<FaceWindow>().OnMaidAddEvent(maid);
        if (mgr.select_maid_ == null) SetSelectMaid(maid);
    }

    public void RemoveMaid(Maid maid)
    {
        active_maid_list_.Remove(maid);
        if (mgr.select_maid_ == maid) SetSelectMaid(active_maid_list_.Count > 0 ? active_maid_list_[0] : null);
    }

    // 選択メイドの切り替え: ポーズ編集も選択メイドの IK に切り替わる
    private void SetSelectMaid(Maid maid)
    {
        mgr.select_maid_ = maid;
        GameObject.Find("PoseEditWindow").GetComponent<PoseEditWindow>().ik_mgr_ = maid == null ? null : maid.GetComponent<IKManager>();
    }

    public void OnClickCameraFocus() { }
}

public class WindowPartsTransform
{
    public enum AxisVisibleType { Off, On }

    public AxisVisibleType axis_visible_type;
    public List<Action> onChangeAxisVisibleType = new List<Action>();
}

public class PoseEditWindow : MonoBehaviour
{
    internal IKManager ik_mgr_;
    public WFCheckBox CheckbtnUse = new WFCheckBox("btnUse", false);

    public IKManager ik_mgr { get { return ik_mgr_; } }

    public void OnClickUseCheck(WFCheckBox check_box) { }
}

public class FingerBlend { }

public class GizmoRender : MonoBehaviour
{
    public bool Visible;
}

public class GizmoRenderTarget : GizmoRender
{
    public IKManager ik_mgr;
    public Transform target_trans;
    public float offsetScale = 1.0f;
    public float lineRSelectedThick;
    public bool VisibleRotateX;
    public bool VisibleRotateY;
    public bool VisibleRotateZ;
}

// メイドごとの IK 管理（メイドの GameObject に付く）。回転ギズモは名前の付いた子 GameObject
public class IKManager : MonoBehaviour
{
    public enum BoneType { Head, ATTACHPOINT }
    public enum BoneSetType { Body }

    protected Dictionary<BoneType, KeyValuePair<BoneSetType, GameObject>> bone_dic_ = new Dictionary<BoneType, KeyValuePair<BoneSetType, GameObject>>();
    protected List<KeyValuePair<BoneType, GameObject>> sort_bone_list_ = new List<KeyValuePair<BoneType, GameObject>>();
    protected FingerBlend finger_blend_ = new FingerBlend();
    protected Dictionary<BoneType, GizmoRenderTarget> gizmo_render_dic_ = new Dictionary<BoneType, GizmoRenderTarget>();

    // ホストが呼ぶ: 頭の回転ギズモ（非表示）とアタッチポイントのギズモ（表示）
    public void Init(Maid maid)
    {
        foreach (BoneType type in new BoneType[] { BoneType.Head, BoneType.ATTACHPOINT })
        {
            GameObject go = new GameObject(type.ToString());
            go.transform.SetParent(transform, false);
            GizmoRenderTarget gizmo = go.AddComponent<GizmoRenderTarget>();
            gizmo.ik_mgr = this;
            gizmo.target_trans = maid.body0.trsHead;
            gizmo.Visible = type == BoneType.ATTACHPOINT;
            gizmo_render_dic_[type] = gizmo;
        }
    }

    public void SetRotateVisibleBone(BoneType type, bool visible)
    {
        gizmo_render_dic_[type].Visible = visible;
    }

    public void Flip() { }
}

public class PhotoFaceData
{
    // 表情プリセット（ゲームのデータの代わりに 1 件）
    protected static readonly List<PhotoFaceData> data_list = new List<PhotoFaceData> { new PhotoFaceData(10, "通常", "通常") };

    public long id;
    public string name;
    public string setting_name;

    public PhotoFaceData(long id, string name, string setting_name) { this.id = id; this.name = name; this.setting_name = setting_name; }

    public static PhotoFaceData Get(long id) { return data_list.Find(d => d.id == id); }
}

// 表情スライダー（face_window がある時）は、選択メイドの同じ名前のブレンド値を読み書きする
public class SliderAndInputValue
{
    internal FaceWindow face_window;
    internal string morph_name;
    protected float value_;
    public float ResetNum;

    public float value
    {
        get { int index = 0; float[] values = face_window == null ? null : face_window.GetSelectMaidBlendValues(morph_name, out index); return values == null ? value_ : values[index]; }
        set { int index = 0; float[] values = face_window == null ? null : face_window.GetSelectMaidBlendValues(morph_name, out index); if (values == null) value_ = value; else values[index] = value; }
    }
}

public class WindowPartsInputSliderSet
{
    public class SliderAndInputSet
    {
        public string Name;
        public SliderAndInputValue Object = new SliderAndInputValue();
    }

    public List<SliderAndInputSet> SliderAndInput = new List<SliderAndInputSet>();

    public WindowPartsInputSliderSet(params string[] names)
    {
        foreach (string name in names) SliderAndInput.Add(new SliderAndInputSet { Name = name });
    }
}

public class WindowPartsFaceMorph
{
    protected WindowPartsInputSliderSet[] propValInput;
    protected Dictionary<string, Dictionary<string, float[]>> backupBlendSets = new Dictionary<string, Dictionary<string, float[]>>();

    public WindowPartsFaceMorph(FaceWindow window, WindowPartsInputSliderSet[] sliders)
    {
        propValInput = sliders;
        foreach (WindowPartsInputSliderSet set in sliders)
        {
            foreach (WindowPartsInputSliderSet.SliderAndInputSet slider in set.SliderAndInput)
            {
                slider.Object.face_window = window;
                slider.Object.morph_name = slider.Name;
            }
        }
    }

    // 配置された時のブレンド値を控える
    internal void Backup(Maid maid)
    {
        Dictionary<string, float[]> backup = new Dictionary<string, float[]>();
        foreach (KeyValuePair<string, float[]> kv in maid.body0.Face.morph.dicBlendSet) backup[kv.Key] = (float[])kv.Value.Clone();
        backupBlendSets[maid.status.guid] = backup;
    }
}

public class FaceWindow : MonoBehaviour
{
    public WindowPartsFaceMorph FaceMorphInput;
    public WFCheckBox CheckOpenMouse = new WFCheckBox("口を開ける", false);
    public WFCheckBox CheckBoxEyeToCamera = new WFCheckBox("視線追従", true);
    public WFCheckBox CheckBoxFaceToCamera = new WFCheckBox("カメラへ顔を向ける", true);
    public WindowPartsInputSliderSet SliderFaceToX = new WindowPartsInputSliderSet("FaceToX");
    public WindowPartsInputSliderSet SliderFaceToY = new WindowPartsInputSliderSet("FaceToY");
    protected Dictionary<string, WFCheckBox> add_option_dic_ = new Dictionary<string, WFCheckBox>();
    protected Dictionary<string, Dictionary<string, string>> hDicStoreData = new Dictionary<string, Dictionary<string, string>>();

    public FaceWindow()
    {
        FaceMorphInput = new WindowPartsFaceMorph(this, new WindowPartsInputSliderSet[]
        {
            new WindowPartsInputSliderSet("eyeclose", "eyebig", "eyeclose2", "eyeclose3", "eyeclose5", "eyeclose6"),
            new WindowPartsInputSliderSet("mayuha", "mayuup", "mayuv", "mayuvhalf", "mayuw"),
            new WindowPartsInputSliderSet("moutha", "mouthc", "mouthdw", "mouthhe", "mouthi", "mouths", "mouthup", "mouthuphalf"),
        });
        foreach (string key in new string[] { "頬染め1", "頬染め2", "頬染め3", "赤面", "涙1", "涙2", "涙3", "涙(玉)", "涎", "ショック" })
        {
            add_option_dic_.Add(key, new WFCheckBox(key, false));
        }
    }

    // メイドが配置された: 表情プリセットを割り当て、ブレンド値を控える
    internal void OnMaidAddEvent(Maid maid)
    {
        hDicStoreData[maid.status.guid] = new Dictionary<string, string> { { "id", "10" } };
        FaceMorphInput.Backup(maid);
    }

    public Dictionary<string, string> GetMaidStoreData(Maid maid)
    {
        Dictionary<string, string> data;
        return hDicStoreData.TryGetValue(maid.status.guid, out data) ? data : null;
    }

    public void OnClickCheckBoxAddOption(WFCheckBox check_box)
    {
        // Only prints in this stub; the game's FaceWindow applies the effect to the selected
        // maid's face.
        Console.WriteLine("[FaceWindow] OnClickCheckBoxAddOption {0} = {1}", check_box.name, check_box.check);
    }

    // 視線追従は選択メイドの boEyeToCam を切り替える
    public void OnClickCheckBox(WFCheckBox check_box)
    {
        Console.WriteLine("[FaceWindow] OnClickCheckBox {0} = {1}", check_box.name, check_box.check);
        if (check_box == CheckBoxEyeToCamera && SelectMaid() != null) SelectMaid().body0.boEyeToCam = check_box.check;
    }

    private Maid SelectMaid()
    {
        GameObject placement = GameObject.Find("PlacementWindow");
        return placement == null ? null : placement.GetComponent<PlacementWindow>().mgr.select_maid;
    }

    // 選択メイドの表情プリセットのブレンド値と、その中の name の位置（メイドがいないかキーが無ければ null）
    internal float[] GetSelectMaidBlendValues(string name, out int index)
    {
        Maid maid = SelectMaid();
        Dictionary<string, string> data = maid == null ? null : GetMaidStoreData(maid);
        float[] values = null;
        index = data != null && maid.body0.Face.morph.hash.ContainsKey(name) ? (int)maid.body0.Face.morph.hash[name] : -1;
        if (index < 0 || !maid.body0.Face.morph.dicBlendSet.TryGetValue(PhotoFaceData.Get(long.Parse(data["id"])).setting_name, out values)) return null;
        return values;
    }
}
