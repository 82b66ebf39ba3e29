// Stand-in for the game COM3D2's characters (Assembly-CSharp): Maid with its status, props and
// body (TBody, TBodySkin, TMorph), GameMain, CharacterMgr, CMT, ThumShot and Size<T>. No model is
// loaded or rendered: the host (example/) builds each maid's shape keys and bone tree.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public enum MPN { eye_hi, eye_hi_r }

public class MaidStatus
{
    public string guid = string.Empty;
    public string lastName = string.Empty;
    public string firstName = string.Empty;
}

public class MaidProp
{
    public string strFileName = string.Empty;
}

public class Maid : MonoBehaviour
{
    public MaidStatus status = new MaidStatus();
    public TBody body0 = new TBody();
    public bool IsBusy;
    public bool MabatakiUpdateStop;
    protected Dictionary<MPN, MaidProp> hDicProp = new Dictionary<MPN, MaidProp>();

    public MaidProp GetProp(MPN mpn)
    {
        if (!hDicProp.ContainsKey(mpn)) hDicProp[mpn] = new MaidProp();
        return hDicProp[mpn];
    }

    public void SetProp(MPN mpn, string filename, int f_nFileNameRID, bool f_bTemp, bool f_bNoScale)
    {
        GetProp(mpn).strFileName = filename;
    }

    // 変更されたパーツを読み込み直す
    public void AllProcPropSeqStart()
    {
        // This stub only logs the eye highlight file names; the game's Maid reloads the changed
        // parts here.
        Console.WriteLine("[Maid] {0}{1}: AllProcPropSeqStart eye_hi={2} eye_hi_r={3}", status.lastName, status.firstName, GetProp(MPN.eye_hi).strFileName, GetProp(MPN.eye_hi_r).strFileName);
    }
}

public class TBody
{
    public TBodySkin Face = new TBodySkin();
    public GameObject m_Bones;
    public Transform trsHead;
    public Transform trsEyeL;
    public Transform trsEyeR;
    public Transform trsLookTarget;
    public Quaternion quaDefEyeL = Quaternion.identity;
    public Quaternion quaDefEyeR = Quaternion.identity;
    public float m_editYorime;
    public bool boEyeToCam;
    public bool boChkEye;
    public bool boLockHeadAndEye;
}

public class TBodySkin
{
    public TMorph morph = new TMorph();
}

public class TMorph
{
    // シェイプキー名 → ブレンド値のインデックス
    public Hashtable hash = new Hashtable();
    public Dictionary<string, float[]> dicBlendSet = new Dictionary<string, float[]>();
    public float EyeMabataki;
}

public class GameMain
{
    public static GameMain Instance;
    public CharacterMgr CharacterMgr = new CharacterMgr();
    public GameObject ThumCamera;
}

public class CharacterMgr
{
    // メイドの配置スロット（空きは null）
    public readonly List<Maid> MaidSlots = new List<Maid>();

    public int GetMaidCount() { return MaidSlots.Count; }

    public Maid GetMaid(int nMaidNo) { return MaidSlots[nMaidNo]; }

    public Maid GetMaid(string guid)
    {
        return MaidSlots.Find(m => m != null && m.status.guid == guid);
    }
}

public static class CMT
{
    public static Transform SearchObjName(Transform t, string name, bool boSMPass)
    {
        if (t.name == name) return t;
        foreach (Transform child in t)
        {
            Transform found = SearchObjName(child, name, boSMPass);
            if (found != null) return found;
        }
        return null;
    }
}

public struct Size<T>
{
    public T width;
    public T height;

    public Size(T width, T height) { this.width = width; this.height = height; }
}

// サムネイル撮影: レンダラーは無いので、求められた大きさの白い画像を返す
public class ThumShot : MonoBehaviour
{
    public Texture2D RenderThum(Camera f_cam, RenderTexture f_rtMain, RenderTexture f_rtSub, Size<int> f_size, bool f_bTransparent)
    {
        Texture2D tex = new Texture2D(f_size.width, f_size.height);
        Color32[] pixels = tex.GetPixels32();
        for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(255, 255, 255, 255);
        tex.SetPixels32(pixels);
        return tex;
    }
}
