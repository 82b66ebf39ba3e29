/*
 * Holds the settings of one face expression and converts them to and from a versioned binary
 * layout, and to text through CompressedBase64. The settings are fixed-length float and bool
 * arrays, two highlight menu names, a string-to-float dictionary and a HeadLockState. GetBinary
 * writes every field in a fixed order, and SetBinary reads the same order back. The highlight
 * section is read only when the stored version exceeds 1000, the dictionary only above 1100, and
 * the head-lock block only at 1400 or higher. Every constructor calls Init before decoding, so
 * sections absent from older data keep their defaults. A separate flag array records which
 * sections a copy-paste includes.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System;
using System.Text;

namespace COM3D2.StudioExFaceManager.Plugin
{
    public class FaceParameters
    {
        /// <summary>
        /// Written as the first Int32 of every buffer. GetBinary and SetBinary must change together
        /// and in the same order, and any newly appended section needs its own version gate in
        /// SetBinary.
        /// </summary>
        public const int nVersionCode = 1400;

        /// <summary>
        /// Always reports the constant; the version read by SetBinary is not stored, and the setter
        /// discards its value.
        /// </summary>
        public int Version
        {
            get { return nVersionCode; }
            private set { }
        }

        /// <summary>
        /// Produces one line per array element plus the highlight fields; only flgCancelMabataki is
        /// shown from the head-lock state.
        /// </summary>
        public string GetDebugText()
        {
            StringBuilder hSB = new StringBuilder();

            hSB.AppendFormat("[Face Parameter Detail]: Version Code {0}\n", nVersionCode);
            SupportSetJointParams(hSB, pdFaceParamEyes, "Std.Eye  ");
            SupportSetJointParams(hSB, pdFaceParamBrows, "Std.Brow ");
            SupportSetJointParams(hSB, pdFaceParamMouths, "Std.Mouth");
            SupportSetJointParams(hSB, pdExFaceParamEyes, "Ext.Eye");
            SupportSetJointParams(hSB, pdExFaceParamBrows, "Ext.Brow");
            SupportSetJointParams(hSB, pdExFaceParamMouths, "Ext.Mouth");
            SupportSetJointFlgs(hSB, pflgPrimaryAdditionalFaceState, "Add.1st");
            SupportSetJointFlgs(hSB, pflgSecondaryAdditionalFaceState, "Add.2nd");
            SupportSetJointParams(hSB, pdTertiaryAdditionalParams, "Add.3rd");
            hSB.AppendFormat("  Highlight.Remove    : {0}\n", flgRemoveHighlight);
            hSB.AppendFormat("  Highlight.LeftMenu  : {0}\n", pszLeftHighlightMenu);
            hSB.AppendFormat("  Highlight.RightMenu : {0}\n", pszRightHighlightMenu);
            hSB.AppendFormat("CanncelMabataki       : {0}\n", hHeadLockState.flgCancelMabataki);

            return hSB.ToString();
        }

        /// <summary>
        /// Indices are printed 1-based, so header "Std.Eye  " with value 0.5 at index 0 gives "
        /// Std.Eye  .1  :  0.5".
        /// </summary>
        protected void SupportSetJointParams(StringBuilder hSB, float[] pdArray, string pszHeader)
        {
            for(int i = 0; i < pdArray.Length; i++)
            {
                hSB.AppendFormat("  {0}.{1}  :  {2}\n", pszHeader, i + 1, pdArray[i]);
            }
        }

        protected void SupportSetJointFlgs(StringBuilder hSB, bool[] pflgArray, string pszHeader)
        {
            for(int i = 0; i < pflgArray.Length; i++)
            {
                hSB.AppendFormat("  {0}.{1}  :  {2}\n", pszHeader, i + 1, pflgArray[i]);
            }
        }

        /// <summary>
        /// These counts fix the byte layout: BinaryWriter writes each float as 4 bytes and each
        /// bool as 1 byte. The fixed part is 4 (version) + 27 floats × 4 = 108 + 13 bools + 2
        /// floats × 4 = 8, totalling 133 bytes before the highlight section. Changing any count
        /// shifts every later offset and breaks existing files.
        /// </summary>
        protected const int nFaceParamEyesCount = 6;
        protected const int nFaceParamBrowsCount = 5;
        protected const int nFaceParamMouthsCount = 8;
        protected const int nExFaceParamEyesCount = 4;
        /// <summary>
        /// A count of zero yields an empty array, which writes, reads and prints nothing.
        /// </summary>
        protected const int nExFaceParamBrowsCount = 0;
        protected const int nExFaceParamMouthsCount = 4;
        protected const int nPrimaryAdditionalFaceStateCount = 10;
        protected const int nSecondaryAdditionalFaceStateCount = 3;
        protected const int nTertiaryAdditionalFaceParamCount = 2;

        public float[] pdFaceParamEyes = new float[nFaceParamEyesCount];
        public float[] pdFaceParamBrows = new float[nFaceParamBrowsCount];
        public float[] pdFaceParamMouths = new float[nFaceParamMouthsCount];
        public float[] pdExFaceParamEyes = new float[nExFaceParamEyesCount];
        public float[] pdExFaceParamBrows = new float[nExFaceParamBrowsCount];
        public float[] pdExFaceParamMouths = new float[nExFaceParamMouthsCount];
        public bool[] pflgPrimaryAdditionalFaceState = new bool[nPrimaryAdditionalFaceStateCount];
        public bool[] pflgSecondaryAdditionalFaceState = new bool[nSecondaryAdditionalFaceStateCount];
        public float[] pdTertiaryAdditionalParams = new float[nTertiaryAdditionalFaceParamCount];
        /// <summary>
        /// Replaced by a new instance in Init and in SetBinary when the data holds this section.
        /// </summary>
        public Dictionary<string, float> hDicModParameters = new Dictionary<string, float>();

        /// <summary>
        /// Sized in Init to the number of ECopyPasteSection names, 8. The enum values run 0 to 7
        /// without gaps, so each defined member is a valid index.
        /// </summary>
        public bool[] pflgCopyFlg;

        public bool flgRemoveHighlight;
        public string pszLeftHighlightMenu;
        public string pszRightHighlightMenu;

        public HeadLockManager.HeadLockState hHeadLockState;

        public enum ECopyPasteSection
        {
            None = 0,
            Eye,
            Brow,
            Mouth,
            Additional,
            FaceSlideX,
            FaceSlideY,
            Mod,
        }

        public FaceParameters()
        {
            Init();
        }

        /// <summary>
        /// Init runs first, so fields the buffer does not contain keep their reset values.
        /// </summary>
        public FaceParameters(byte[] buf)
        {
            Init();
            SetBinary(buf);
        }

        public FaceParameters(string code)
        {
            Init();
            SetCompressedBase64(code);
        }

        /// <summary>
        /// Resets every value. The parameter arrays keep their instances and lengths, while the
        /// copy flags, the dictionary and the head-lock state are replaced by new objects.
        /// </summary>
        public void Init()
        {
            //コピー対象フラグ初期化
            pflgCopyFlg = new bool[System.Enum.GetNames(typeof(ECopyPasteSection)).Length];
            for(int i = 0; i < pflgCopyFlg.Length; i++)
            {
                pflgCopyFlg[i] = false;
            }

            //nFaceParamEyesCount
            for(int i = 0; i < pdFaceParamEyes.Length; i++)
            {
                pdFaceParamEyes[i] = 0.0f;
            }

            //nFaceParamBrowsCount
            for(int i = 0; i < pdFaceParamBrows.Length; i++)
            {
                pdFaceParamBrows[i] = 0.0f;
            }

            //nFaceParamMouthsCount
            for(int i = 0; i < pdFaceParamMouths.Length; i++)
            {
                pdFaceParamMouths[i] = 0.0f;
            }

            //nExFaceParamEyesCount
            for(int i = 0; i < pdExFaceParamEyes.Length; i++)
            {
                pdExFaceParamEyes[i] = 0.0f;
            }

            //nExFaceParamBrowsCount
            for(int i = 0; i < pdExFaceParamBrows.Length; i++)
            {
                pdExFaceParamBrows[i] = 0.0f;
            }

            //nExFaceParamMouthsCount
            for(int i = 0; i < pdExFaceParamMouths.Length; i++)
            {
                pdExFaceParamMouths[i] = 0.0f;
            }

            //nPrimaryAdditionalFaceStateCount
            for(int i = 0; i < pflgPrimaryAdditionalFaceState.Length; i++)
            {
                pflgPrimaryAdditionalFaceState[i] = false;
            }

            //nSecondaryAdditionalFaceStateCount
            for(int i = 0; i < pflgSecondaryAdditionalFaceState.Length; i++)
            {
                pflgSecondaryAdditionalFaceState[i] = false;
            }

            //nTertiaryAdditionalFaceParamCount
            for(int i = 0; i < pdTertiaryAdditionalParams.Length; i++)
            {
                pdTertiaryAdditionalParams[i] = 0.0f;
            }

            //ハイライト除去
            flgRemoveHighlight = false;
            pszLeftHighlightMenu = string.Empty;
            pszRightHighlightMenu = string.Empty;

            //頭部・視線移動
            hDicModParameters = new Dictionary<string, float>();

            hHeadLockState = new HeadLockManager.HeadLockState();
        }

        public void SetClipboardFlg(ECopyPasteSection mode, bool flg)
        {
            // The enum value is cast directly to an index, so a value outside 0..7 throws
            // IndexOutOfRangeException.
            pflgCopyFlg[(int)mode] = flg;
        }

        public bool CheckClipboardFlg(ECopyPasteSection mode)
        {
            return pflgCopyFlg[(int)mode];
        }

        /// <summary>
        /// Layout: version, the nine arrays in declaration order, the highlight bool and two
        /// length-prefixed strings, then the dictionary count and its key/value pairs. The
        /// head-lock block follows, with enum modes as Int32, quaternions as x, y, z, w and the
        /// Euler angles as x, y, z, and it ends with the eye-scale fields.
        /// </summary>
        public byte[] GetBinary()
        {
            MemoryStream hMS = new MemoryStream();
            BinaryWriter hBW = new BinaryWriter(hMS);

            hBW.Write(nVersionCode);

            for(int i = 0; i < pdFaceParamEyes.Length; i++)
            {
                hBW.Write(pdFaceParamEyes[i]);
            }

            for(int i = 0; i < pdFaceParamBrows.Length; i++)
            {
                hBW.Write(pdFaceParamBrows[i]);
            }

            for(int i = 0; i < pdFaceParamMouths.Length; i++)
            {
                hBW.Write(pdFaceParamMouths[i]);
            }

            for(int i = 0; i < pdExFaceParamEyes.Length; i++)
            {
                hBW.Write(pdExFaceParamEyes[i]);
            }

            for(int i = 0; i < pdExFaceParamBrows.Length; i++)
            {
                hBW.Write(pdExFaceParamBrows[i]);
            }

            for(int i = 0; i < pdExFaceParamMouths.Length; i++)
            {
                hBW.Write(pdExFaceParamMouths[i]);
            }

            for(int i = 0; i < pflgPrimaryAdditionalFaceState.Length; i++)
            {
                hBW.Write(pflgPrimaryAdditionalFaceState[i]);
            }

            for(int i = 0; i < pflgSecondaryAdditionalFaceState.Length; i++)
            {
                hBW.Write(pflgSecondaryAdditionalFaceState[i]);
            }

            for(int i = 0; i < pdTertiaryAdditionalParams.Length; i++)
            {
                hBW.Write(pdTertiaryAdditionalParams[i]);
            }

            hBW.Write(flgRemoveHighlight);
            hBW.Write(pszLeftHighlightMenu);
            hBW.Write(pszRightHighlightMenu);

            // The count is written first so the reader knows how many key/value pairs follow; they
            // are written in the dictionary's enumeration order.
            hBW.Write(hDicModParameters.Count);
            foreach(KeyValuePair<string, float> pair in hDicModParameters)
            {
                hBW.Write(pair.Key);
                hBW.Write(pair.Value);
            }

            hBW.Write(hHeadLockState.flgCancelMabataki);
            hBW.Write(hHeadLockState.flgEnableLock);
            hBW.Write(hHeadLockState.flgShowHeadGizmo);
            hBW.Write(hHeadLockState.flgShowEyeLGizmo);
            hBW.Write(hHeadLockState.flgShowEyeRGizmo);
            hBW.Write((int)(hHeadLockState.flgEyeLockMode));
            hBW.Write((int)(hHeadLockState.flgOldEyeLockMode));
            hBW.Write(hHeadLockState.hCurrentHeadLocalRotation.x);
            hBW.Write(hHeadLockState.hCurrentHeadLocalRotation.y);
            hBW.Write(hHeadLockState.hCurrentHeadLocalRotation.z);
            hBW.Write(hHeadLockState.hCurrentHeadLocalRotation.w);
            hBW.Write(hHeadLockState.hCurrentEyeLLocalRotation.x);
            hBW.Write(hHeadLockState.hCurrentEyeLLocalRotation.y);
            hBW.Write(hHeadLockState.hCurrentEyeLLocalRotation.z);
            hBW.Write(hHeadLockState.hCurrentEyeLLocalRotation.w);
            hBW.Write(hHeadLockState.hCurrentEyeRLocalRotation.x);
            hBW.Write(hHeadLockState.hCurrentEyeRLocalRotation.y);
            hBW.Write(hHeadLockState.hCurrentEyeRLocalRotation.z);
            hBW.Write(hHeadLockState.hCurrentEyeRLocalRotation.w);
            hBW.Write(hHeadLockState.hInitHeadLocalRotation.x);
            hBW.Write(hHeadLockState.hInitHeadLocalRotation.y);
            hBW.Write(hHeadLockState.hInitHeadLocalRotation.z);
            hBW.Write(hHeadLockState.hInitHeadLocalRotation.w);
            // The initial eye rotations are written from their Regular quaternion; SetBinary wraps
            // them back into QuaternionEx.
            hBW.Write(hHeadLockState.hInitEyeLLocalRotation.Regular.x);
            hBW.Write(hHeadLockState.hInitEyeLLocalRotation.Regular.y);
            hBW.Write(hHeadLockState.hInitEyeLLocalRotation.Regular.z);
            hBW.Write(hHeadLockState.hInitEyeLLocalRotation.Regular.w);
            hBW.Write(hHeadLockState.hInitEyeRLocalRotation.Regular.x);
            hBW.Write(hHeadLockState.hInitEyeRLocalRotation.Regular.y);
            hBW.Write(hHeadLockState.hInitEyeRLocalRotation.Regular.z);
            hBW.Write(hHeadLockState.hInitEyeRLocalRotation.Regular.w);
            hBW.Write(hHeadLockState.hEyeEulerAngle.x);
            hBW.Write(hHeadLockState.hEyeEulerAngle.y);
            hBW.Write(hHeadLockState.hEyeEulerAngle.z);

            hBW.Write(hHeadLockState.flgSyncEyeScale);
            hBW.Write(hHeadLockState.dScaleEyeL);
            hBW.Write(hHeadLockState.dScaleEyeR);

            // Closing the writer also closes the MemoryStream, but ToArray still returns its
            // contents after close.
            hBW.Close();
            {
                byte[] buf = hMS.ToArray();
                hMS.Close();
                return buf;
            }
        }

        /// <summary>
        /// Reads in the same order as GetBinary. A buffer stamped 1100 reads the highlight section
        /// (1100 &gt; 1000) but neither the dictionary (not &gt; 1100) nor the head-lock block
        /// (&lt; 1400). On any exception, such as EndOfStreamException from a truncated buffer, the
        /// error is logged and both streams are closed. Fields assigned before the failure keep the
        /// values read so far.
        /// </summary>
        public void SetBinary(byte[] pnBuf)
        {
            MemoryStream hMS = new MemoryStream(pnBuf);
            BinaryReader hBR = new BinaryReader(hMS);

            try
            {
                int nVersion = hBR.ReadInt32();

                for (int i = 0; i < pdFaceParamEyes.Length; i++)
                {
                    pdFaceParamEyes[i] = hBR.ReadSingle();
                }

                for (int i = 0; i < pdFaceParamBrows.Length; i++)
                {
                    pdFaceParamBrows[i] = hBR.ReadSingle();
                }

                for (int i = 0; i < pdFaceParamMouths.Length; i++)
                {
                    pdFaceParamMouths[i] = hBR.ReadSingle();
                }

                for (int i = 0; i < pdExFaceParamEyes.Length; i++)
                {
                    pdExFaceParamEyes[i] = hBR.ReadSingle();
                }

                for (int i = 0; i < pdExFaceParamBrows.Length; i++)
                {
                    pdExFaceParamBrows[i] = hBR.ReadSingle();
                }

                for (int i = 0; i < pdExFaceParamMouths.Length; i++)
                {
                    pdExFaceParamMouths[i] = hBR.ReadSingle();
                }

                for (int i = 0; i < pflgPrimaryAdditionalFaceState.Length; i++)
                {
                    pflgPrimaryAdditionalFaceState[i] = hBR.ReadBoolean();
                }

                for (int i = 0; i < pflgSecondaryAdditionalFaceState.Length; i++)
                {
                    pflgSecondaryAdditionalFaceState[i] = hBR.ReadBoolean();
                }

                for (int i = 0; i < pdTertiaryAdditionalParams.Length; i++)
                {
                    pdTertiaryAdditionalParams[i] = hBR.ReadSingle();
                }

                if (nVersion > 1000)
                {
                    flgRemoveHighlight = hBR.ReadBoolean();
                    pszLeftHighlightMenu = hBR.ReadString();
                    pszRightHighlightMenu = hBR.ReadString();
                }

                if (nVersion > 1100)
                {
                    // The dictionary is replaced before reading, so a failure partway leaves only
                    // the pairs read so far. A duplicate key makes Add throw, which the catch
                    // below handles.
                    hDicModParameters = new Dictionary<string, float>();
                    int nParamCount = hBR.ReadInt32();
                    for (int i = 0; i < nParamCount; i++)
                    {
                        string szKey = hBR.ReadString();
                        float dValue = hBR.ReadSingle();
                        hDicModParameters.Add(szKey, dValue);
                    }
                }

                // The head-lock block must be read in exactly the order GetBinary writes it:
                // flags, two Int32 modes, five quaternions, the Euler angles, then the eye-scale
                // values.
                if (nVersion >= nVersionCode)
                {
                    hHeadLockState.flgCancelMabataki = hBR.ReadBoolean();
                    hHeadLockState.flgEnableLock = hBR.ReadBoolean();
                    hHeadLockState.flgShowHeadGizmo = hBR.ReadBoolean();
                    hHeadLockState.flgShowEyeLGizmo = hBR.ReadBoolean();
                    hHeadLockState.flgShowEyeRGizmo = hBR.ReadBoolean();
                    hHeadLockState.flgEyeLockMode = (HeadLockManager.EEyeLockMode)(hBR.ReadInt32());
                    hHeadLockState.flgOldEyeLockMode = (HeadLockManager.EEyeLockMode)(hBR.ReadInt32());
                    hHeadLockState.hCurrentHeadLocalRotation = new Quaternion(hBR.ReadSingle(), hBR.ReadSingle(), hBR.ReadSingle(), hBR.ReadSingle());
                    hHeadLockState.hCurrentEyeLLocalRotation = new Quaternion(hBR.ReadSingle(), hBR.ReadSingle(), hBR.ReadSingle(), hBR.ReadSingle());
                    hHeadLockState.hCurrentEyeRLocalRotation = new Quaternion(hBR.ReadSingle(), hBR.ReadSingle(), hBR.ReadSingle(), hBR.ReadSingle());
                    hHeadLockState.hInitHeadLocalRotation = new Quaternion(hBR.ReadSingle(), hBR.ReadSingle(), hBR.ReadSingle(), hBR.ReadSingle());
                    hHeadLockState.hInitEyeLLocalRotation = new HeadLockManager.QuaternionEx(new Quaternion(hBR.ReadSingle(), hBR.ReadSingle(), hBR.ReadSingle(), hBR.ReadSingle()));
                    hHeadLockState.hInitEyeRLocalRotation = new HeadLockManager.QuaternionEx(new Quaternion(hBR.ReadSingle(), hBR.ReadSingle(), hBR.ReadSingle(), hBR.ReadSingle()));
                    hHeadLockState.hEyeEulerAngle = new Vector3(hBR.ReadSingle(), hBR.ReadSingle(), hBR.ReadSingle());

                    hHeadLockState.flgSyncEyeScale = hBR.ReadBoolean();
                    hHeadLockState.dScaleEyeL = hBR.ReadSingle();
                    hHeadLockState.dScaleEyeR = hBR.ReadSingle();
                }
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("[StudioEx Face Manager]: 設定ファイルの読み込みに失敗しました。\n{0}", e));
                hBR.Close();
                hMS.Close();
                return;
            }

            hBR.Close();
            hMS.Close();
        }

        /// <summary>
        /// Text form of GetBinary for clipboard-style transfer; SetCompressedBase64 reverses it
        /// with the same version rules.
        /// </summary>
        public string GetCompressedBase64()
        {
            byte[] buf = GetBinary();
            return CompressedBase64.Encode(buf);
        }

        public void SetCompressedBase64(string source)
        {
            // Decoding happens before SetBinary's try block, so anything thrown by
            // CompressedBase64.Decode reaches the caller instead of being logged.
            byte[] buf = CompressedBase64.Decode(source);
            SetBinary(buf);
        }
    }
}
