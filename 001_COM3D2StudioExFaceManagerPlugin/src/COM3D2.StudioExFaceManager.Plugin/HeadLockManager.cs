/*
 * Keeps one head and eye lock state per maid, keyed by the maid's status guid, and applies it to
 * the maid's body and to rotate gizmos on the current IK manager. SyncHeadLockDataDictionary has
 * to run with the active maid list before the getters and setters find anything; a maid without an
 * entry reads back default values, and setters ignore it. Turning the lock on sets
 * body0.boLockHeadAndEye and records the current head and eye rotations as the reference pose.
 * UpdateActiveState and UpdateEyeLockMode both end in UpdateGizmos, which finds or creates the eye
 * gizmo objects. A single clipboard state and a single clipboard eye scale let values be copied
 * from one maid to another.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace COM3D2.StudioExFaceManager.Plugin
{
    public class HeadLockManager
    {
        /// <summary>
        /// Per-maid record. The hCurrent rotations are written back to the bones by
        /// UpdateHeadLockParameters. The hInit rotations are the reference pose, captured when the
        /// lock is switched on or when the eye mode leaves Automatic.
        /// </summary>
        public class HeadLockState
        {
            public bool flgCancelMabataki = false;
            public bool flgEnableLock = false;
            public bool flgShowHeadGizmo = false;
            public bool flgShowEyeLGizmo = false;
            public bool flgShowEyeRGizmo = false;
            public EEyeLockMode flgEyeLockMode = EEyeLockMode.Automatic;
            public EEyeLockMode flgOldEyeLockMode = EEyeLockMode.Automatic;
            public Quaternion hCurrentHeadLocalRotation;
            public Quaternion hCurrentEyeLLocalRotation;
            public Quaternion hCurrentEyeRLocalRotation;
            public Quaternion hInitHeadLocalRotation;
            /// <summary>
            /// QuaternionEx keeps the inverse next to the rotation, so it is computed once when the
            /// reference is captured.
            /// </summary>
            public QuaternionEx hInitEyeLLocalRotation;
            public QuaternionEx hInitEyeRLocalRotation;
            public Vector3 hEyeEulerAngle = Vector3.zero;
            public bool flgSyncEyeScale = true;
            public float dScaleEyeL = 1.0f;
            public float dScaleEyeR = 1.0f;
            public GizmoRenderTarget hEyeLGizmoRenderTarget = null;
            public GizmoRenderTarget hEyeRGizmoRenderTarget = null;

            public HeadLockState()
            {
                Init();
            }

            /// <summary>
            /// Restores defaults: lock off, all gizmo flags off, Automatic mode, identity current
            /// rotations, scales 1 and scale sync on. The gizmo targets are only dereferenced here;
            /// their GameObjects under the IK manager are left in place.
            /// </summary>
            public void Init()
            {
                flgCancelMabataki = false;
                flgEnableLock = false;
                flgShowHeadGizmo = false;
                flgShowEyeLGizmo = false;
                flgShowEyeRGizmo = false;
                flgEyeLockMode = EEyeLockMode.Automatic;
                flgOldEyeLockMode = EEyeLockMode.Automatic;

                hCurrentHeadLocalRotation = Quaternion.identity;
                hCurrentEyeLLocalRotation = Quaternion.identity;
                hCurrentEyeRLocalRotation = Quaternion.identity;

                hInitEyeLLocalRotation = new QuaternionEx();
                hInitEyeRLocalRotation = new QuaternionEx();
                hEyeEulerAngle = Vector3.zero;

                flgSyncEyeScale = true;
                dScaleEyeL = 1.0f;
                dScaleEyeR = 1.0f;

                hEyeLGizmoRenderTarget = null;
                hEyeRGizmoRenderTarget = null;
            }

            /// <summary>
            /// Copies field by field. Quaternion and Vector3 are structs, so rebuilding them yields
            /// equal values. The QuaternionEx objects are newly built, so the two states never
            /// share one, and their Inverse is recomputed. The gizmo render targets are the one
            /// thing shared by reference.
            /// </summary>
            public void TransferFrom(HeadLockState rhs)
            {
                flgCancelMabataki = rhs.flgCancelMabataki;
                flgEnableLock = rhs.flgEnableLock;
                flgShowHeadGizmo = rhs.flgShowHeadGizmo;
                flgShowEyeLGizmo = rhs.flgShowEyeLGizmo;
                flgShowEyeRGizmo = rhs.flgShowEyeRGizmo;
                flgEyeLockMode = rhs.flgEyeLockMode;
                flgOldEyeLockMode = rhs.flgOldEyeLockMode;

                hCurrentHeadLocalRotation = new UnityEngine.Quaternion(rhs.hCurrentHeadLocalRotation.x, rhs.hCurrentHeadLocalRotation.y, rhs.hCurrentHeadLocalRotation.z, rhs.hCurrentHeadLocalRotation.w);
                hCurrentEyeLLocalRotation = new UnityEngine.Quaternion(rhs.hCurrentEyeLLocalRotation.x, rhs.hCurrentEyeLLocalRotation.y, rhs.hCurrentEyeLLocalRotation.z, rhs.hCurrentEyeLLocalRotation.w);
                hCurrentEyeRLocalRotation = new UnityEngine.Quaternion(rhs.hCurrentEyeRLocalRotation.x, rhs.hCurrentEyeRLocalRotation.y, rhs.hCurrentEyeRLocalRotation.z, rhs.hCurrentEyeRLocalRotation.w);

                hInitHeadLocalRotation = new UnityEngine.Quaternion(rhs.hInitHeadLocalRotation.x, rhs.hInitHeadLocalRotation.y, rhs.hInitHeadLocalRotation.z, rhs.hInitHeadLocalRotation.w);
                hInitEyeLLocalRotation = new QuaternionEx(new Quaternion(rhs.hInitEyeLLocalRotation.Regular.x, rhs.hInitEyeLLocalRotation.Regular.y, rhs.hInitEyeLLocalRotation.Regular.z, rhs.hInitEyeLLocalRotation.Regular.w));
                hInitEyeRLocalRotation = new QuaternionEx(new Quaternion(rhs.hInitEyeRLocalRotation.Regular.x, rhs.hInitEyeRLocalRotation.Regular.y, rhs.hInitEyeRLocalRotation.Regular.z, rhs.hInitEyeRLocalRotation.Regular.w));
                hEyeEulerAngle = new UnityEngine.Vector3(rhs.hEyeEulerAngle.x, rhs.hEyeEulerAngle.y, rhs.hEyeEulerAngle.z);

                flgSyncEyeScale = rhs.flgSyncEyeScale;
                dScaleEyeL = rhs.dScaleEyeL;
                dScaleEyeR = rhs.dScaleEyeR;

                hEyeLGizmoRenderTarget = rhs.hEyeLGizmoRenderTarget;
                hEyeRGizmoRenderTarget = rhs.hEyeRGizmoRenderTarget;
            }

            /// <summary>
            /// The order is head, right eye, left eye, the same indices SetGizmoState and
            /// GetGizmoStates use. FaceManager.HeadLockGizmoNames must have at least three entries.
            /// </summary>
            public bool[] GetShowGizmoStates()
            {
                bool[] result = new bool[FaceManager.HeadLockGizmoNames.Length];
                result[0] = flgShowHeadGizmo;
                result[1] = flgShowEyeRGizmo;
                result[2] = flgShowEyeLGizmo;

                return result;
            }

            /// <summary>
            /// Builds a one-hot array from the enum's integer value. For example, Synchronized (2)
            /// with five names gives {false, false, true, false, false}.
            /// </summary>
            public bool[] GetEyeLockModeStates()
            {
                bool[] result = new bool[FaceManager.HeadLockEyeEffectNames.Length];
                for (int i = 0; i < result.Length; i++ )
                {
                    result[i] = i == (int)flgEyeLockMode;
                }

                return result;
            }
        }

        public class QuaternionEx
        {
            public Quaternion Regular;
            public Quaternion Inverse;

            public QuaternionEx()
            {
                Regular = new Quaternion();
                Inverse = UnityEngine.Quaternion.Inverse(this.Regular);
            }

            public QuaternionEx(Quaternion rhs)
            {
                Regular = rhs;
                Inverse = UnityEngine.Quaternion.Inverse(rhs);
            }
        }

        /// <summary>
        /// The integer values double as UI indices: SetEyeEffectState casts a plain int to this
        /// type, and GetEyeLockModeStates compares against it.
        /// </summary>
        public enum EEyeLockMode : int
        {
            Automatic = 0,
            Fixed,
            Synchronized,
            Inverse,
            Independent
        }

        /// <summary>
        /// Names of the child objects under the IK manager's transform that hold the left and right
        /// eye gizmos; SupportGetGizmoRenderTarget finds or creates them by these names.
        /// </summary>
        protected readonly string GizmoEyeLName = "Bip01_Head_EyeL";
        protected readonly string GizmoEyeRName = "Bip01_Head_EyeR";

#region Private
        /// <summary>
        /// Keyed by Maid.status.guid; the entries are owned and pruned by
        /// SyncHeadLockDataDictionary.
        /// </summary>
        protected Dictionary<string, HeadLockState> hDicMaidHeadLockData;

        protected HeadLockState hClipboardHeadLockState;
        protected float dClipboardEyeScale;

        /// <summary>
        /// Stays null if no "PoseEditWindow" object exists; UpdateActiveState then skips overriding
        /// its check box.
        /// </summary>
        protected PoseEditWindow hPEW;
#endregion

#region StartUp
        public HeadLockManager()
        {
            Init();
        }

        public void Init()
        {
            hDicMaidHeadLockData = new Dictionary<string, HeadLockState>();
            hClipboardHeadLockState = new HeadLockState();
            dClipboardEyeScale = 1.0f;
            hPEW = null;
        }

        /// <summary>
        /// Calls Init first, so every stored state and both clipboards are dropped before the
        /// window lookup.
        /// </summary>
        public void Startup()
        {
            Init();

            // PoseEditWindowの取得
            GameObject hPEWContainer = GameObject.Find("PoseEditWindow");
            if(hPEWContainer != null)
            {
                hPEW = hPEWContainer.GetComponent<PoseEditWindow>();
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the guid already has an entry.
        /// </summary>
        public void ForceAddHeadLockData(Maid hMaid, HeadLockState hHLS)
        {
            hDicMaidHeadLockData.Add(hMaid.status.guid, hHLS);
        }
#endregion
#region Sync and Clear
        /// <summary>
        /// Rebuilds the dictionary to hold exactly the given maids. A known guid keeps its state. A
        /// new guid gets a default state, and its boLockHeadAndEye is cleared. Maids missing from
        /// the list lose their state. A guid repeated in phMaids makes Add throw.
        /// </summary>
        public void SyncHeadLockDataDictionary(MaidSelector.MaidToken[] phMaids)
        {
            Dictionary<string, HeadLockState> hTmpDicMaidHeadLockData = new Dictionary<string, HeadLockState>();
            foreach(MaidSelector.MaidToken hMt in phMaids)
            {
                HeadLockState hHeadLockState;
                bool hasKey = hDicMaidHeadLockData.ContainsKey(hMt.pszGUID);
                hHeadLockState = hasKey ? hDicMaidHeadLockData[hMt.pszGUID] : new HeadLockState();
                if(!hasKey)
                {
                    hMt.hMaid.body0.boLockHeadAndEye = false;
                }
                hTmpDicMaidHeadLockData.Add(hMt.pszGUID, hHeadLockState);
            }

            hDicMaidHeadLockData = hTmpDicMaidHeadLockData;
        }

        /// <summary>
        /// Resets every stored state to defaults but keeps the entries. It pushes lock-off to each
        /// maid that CharacterMgr still finds by guid.
        /// </summary>
        public void StopHeadLockData()
        {
            foreach (KeyValuePair<string, HeadLockState> kvp in hDicMaidHeadLockData)
            {
                Maid hMaid = GameMain.Instance.CharacterMgr.GetMaid(kvp.Key);
                kvp.Value.Init();
                if (hMaid != null)
                {
                    UpdateActiveState(hMaid, kvp.Value);
                }
            }
        }
#endregion
#region Get Status
        /// <summary>
        /// Returns null for a null maid or an unknown guid; the getters below map null to a default
        /// value.
        /// </summary>
        public HeadLockState GetHeadLockState(Maid hMaid)
        {
            if (hMaid == null) return null;

            bool hasKey = hDicMaidHeadLockData.ContainsKey(hMaid.status.guid);
            if (!hasKey)
            {
                return null;
            }

            return hDicMaidHeadLockData[hMaid.status.guid];
        }

        public bool GetCancelMabatakiState(Maid hMaid)
        {
            HeadLockState hls = GetHeadLockState(hMaid);
            if (hls == null) return false;

            return hls.flgCancelMabataki;
        }

        public bool GetActiveHeadLockState(Maid hMaid)
        {
            HeadLockState hls = GetHeadLockState(hMaid);
            if (hls == null) return false;

            return hls.flgEnableLock;
        }

        /// <summary>
        /// Same order as GetShowGizmoStates; all three are false when the maid has no state.
        /// </summary>
        public bool[] GetGizmoStates(Maid hMaid)
        {
            HeadLockState hls = GetHeadLockState(hMaid);

            List<bool> result = new List<bool>();
            result.Add(hls != null ? hls.flgShowHeadGizmo : false);
            result.Add(hls != null ? hls.flgShowEyeRGizmo : false);
            result.Add(hls != null ? hls.flgShowEyeLGizmo : false);

            return result.ToArray();
        }

        public EEyeLockMode GetEyeEffectState(Maid hMaid)
        {
            HeadLockState hls = GetHeadLockState(hMaid);
            if (hls == null) return EEyeLockMode.Automatic;

            return hls.flgEyeLockMode;
        }

        public bool GetActiveSyncEyeScale(Maid hMaid)
        {
            HeadLockState hls = GetHeadLockState(hMaid);
            if (hls == null) return true;

            return hls.flgSyncEyeScale;
        }

        public float GetEyeScales(Maid hMaid, bool left)
        {
            HeadLockState hls = GetHeadLockState(hMaid);
            if (hls == null) return 1.0f;

            float result = left ? hls.dScaleEyeL : hls.dScaleEyeR;

            return result;
        }
#endregion
#region Set Status
        public void SetCancelMabatakiState(Maid hMaid, bool state)
        {
            HeadLockState hls = GetHeadLockState(hMaid);
            if(hls != null)
            {
                hls.flgCancelMabataki = state;
            }
        }

        public void SetActiveHeadLockState(Maid hMaid, bool state)
        {
            HeadLockState hls = GetHeadLockState(hMaid);
            if (hls != null)
            {
                hls.flgEnableLock = state;
                UpdateActiveState(hMaid, hls);
            }
        }

        /// <summary>
        /// Index 0 is the head, 1 the right eye, 2 the left eye. Any other index changes no flag,
        /// but gizmos are still refreshed.
        /// </summary>
        public void SetGizmoState(Maid hMaid, int index, bool state)
        {
            HeadLockState hls = GetHeadLockState(hMaid);
            if (hls != null)
            {
                switch (index)
                {
                    case 0: hls.flgShowHeadGizmo = state; break;
                    case 1: hls.flgShowEyeRGizmo = state; break;
                    case 2: hls.flgShowEyeLGizmo = state; break;
                    default: break;
                }
                UpdateGizmos(hMaid, hls);
            }
        }

        public void SetEyeEffectState(Maid hMaid, int index)
        {
            HeadLockState hls = GetHeadLockState(hMaid);
            if (hls != null)
            {
                UpdateEyeLockMode(hMaid, hls, index);
            }
        }

        public void SetSyncEyeScale(Maid hMaid, bool state)
        {
            HeadLockState hls = GetHeadLockState(hMaid);
            if (hls == null) return;

            hls.flgSyncEyeScale = state;
        }

        /// <summary>
        /// pdScales[0] is the right eye and pdScales[1] the left, so the array must hold at least
        /// two values.
        /// </summary>
        public void SetEyeScale(Maid hMaid, float[] pdScales)
        {
            HeadLockState hls = GetHeadLockState(hMaid);
            if (hls != null)
            {
                hls.dScaleEyeR = pdScales[0];
                hls.dScaleEyeL = pdScales[1];
            }
        }
#endregion
#region Update

        /// <summary>
        /// 首・目姿勢の適用とGizmo描画
        /// </summary>
        public void UpdateHeadLockParameters(Maid hMaid, HeadLockState hls)
        {
            // UpdateActiveState runs first; when the lock is on, it re-captures the reference pose
            // from the bones before the stored current rotations overwrite them.
            UpdateActiveState(hMaid, hls);
            UpdateGizmos(hMaid, hls);

            hMaid.body0.trsHead.localRotation = hls.hCurrentHeadLocalRotation;
            hMaid.body0.trsEyeL.localRotation = hls.hCurrentEyeLLocalRotation;
            hMaid.body0.trsEyeR.localRotation = hls.hCurrentEyeRLocalRotation;
        }

        /// <summary>
        /// Ticks PoseEditWindow's use check box on every call, including when the lock is being
        /// turned off.
        /// </summary>
        protected void UpdateActiveState(Maid hMaid, HeadLockState hls)
        {
            // PoseEditWindowのbtnUseをonに上書き
            if (hPEW != null)
            {
                hPEW.CheckbtnUse.check = true;
                hPEW.OnClickUseCheck(hPEW.CheckbtnUse);
            }

            // マスタースイッチ動作
            hMaid.body0.boLockHeadAndEye = hls.flgEnableLock;
            // Enabling the lock snapshots the present bone rotations as the reference and clears
            // the accumulated eye Euler angle.
            if(hls.flgEnableLock)
            {
                hls.hInitHeadLocalRotation = new Quaternion(hMaid.body0.trsHead.localRotation.x, hMaid.body0.trsHead.localRotation.y, hMaid.body0.trsHead.localRotation.z, hMaid.body0.trsHead.localRotation.w);
                hls.hInitEyeLLocalRotation = new QuaternionEx(hMaid.body0.trsEyeL.localRotation);
                hls.hInitEyeRLocalRotation = new QuaternionEx(hMaid.body0.trsEyeR.localRotation);
                hls.hEyeEulerAngle = UnityEngine.Vector3.zero;
            }

            UpdateGizmos(hMaid, hls);
        }

        protected void UpdateGizmos(Maid hMaid, HeadLockState hls)
        {
            bool vVisible = false;

            // Without an IK manager nothing is changed, and the stored gizmo targets keep their
            // previous values.
            IKManager ik_mgr = MaidSelector.Instance.GetCurrentIKManager();
            if (ik_mgr == null) return;

            // 頭操作用Gizmoの描画設定
            ik_mgr.SetRotateVisibleBone(IKManager.BoneType.Head, hls.flgEnableLock && hls.flgShowHeadGizmo);

            // 左目操作用Gizmoの描画設定
            GizmoRenderTarget hLeftGizmoRenderTarget = SupportGetGizmoRenderTarget(hMaid, ik_mgr, true);

            // The left gizmo shows when the lock is on, the mode is not Fixed, and either its own
            // flag is set or the mode is Synchronized or Inverse with the right-eye flag set.
            // Example: Synchronized, right flag on, left flag off gives a visible left gizmo.
            vVisible = hls.flgEyeLockMode == EEyeLockMode.Synchronized || hls.flgEyeLockMode == EEyeLockMode.Inverse ?
                hls.flgShowEyeRGizmo : false;
            hLeftGizmoRenderTarget.Visible = hls.flgEnableLock &&
                hls.flgEyeLockMode != EEyeLockMode.Fixed && (hls.flgShowEyeLGizmo ? true : vVisible);
            hls.hEyeLGizmoRenderTarget = hLeftGizmoRenderTarget;

            // 右目操作用Gizmoの描画設定
            GizmoRenderTarget hRightGizmoRenderTarget = SupportGetGizmoRenderTarget(hMaid, ik_mgr, false);

            // The right gizmo shows only when the lock is on, the mode is not Fixed, its flag is
            // set, and the mode is neither Synchronized nor Inverse. In those two modes the right
            // flag drives the left gizmo instead.
            vVisible = hls.flgEyeLockMode != EEyeLockMode.Synchronized && !(hls.flgEyeLockMode == EEyeLockMode.Inverse);
            hRightGizmoRenderTarget.Visible = !hls.flgEnableLock || hls.flgEyeLockMode == EEyeLockMode.Fixed || !hls.flgShowEyeRGizmo ?
                false : vVisible;
            hls.hEyeRGizmoRenderTarget = hRightGizmoRenderTarget;
        }

        /// <summary>
        /// 目操作用Gizmoだけを隠す
        /// </summary>
        public void HideGizmo(Maid hMaid)
        {
            // Hides only the eye gizmos; the head gizmo and all show flags are untouched, so
            // ContinuouslyGizmoRecovering can bring them back.
            HeadLockState hls = GetHeadLockState(hMaid);
            if (hls == null) return;

            if (hls.hEyeLGizmoRenderTarget != null)
            {
                hls.hEyeLGizmoRenderTarget.Visible = false;
            }

            if (hls.hEyeRGizmoRenderTarget != null)
            {
                hls.hEyeRGizmoRenderTarget.Visible = false;
            }
        }

        /// <summary>
        /// 表示中のGizmoがあれば描画設定を更新する
        /// </summary>
        public void ContinuouslyGizmoRecovering(Maid hMaid, HeadLockState hls)
        {
            // If any show flag is set, visibility is re-applied; this also undoes HideGizmo.
            bool vActive = hls.flgShowHeadGizmo || hls.flgShowEyeLGizmo || hls.flgShowEyeRGizmo;
            if (vActive)
            {
                UpdateGizmos(hMaid, hls);
            }
        }

        /// <summary>
        /// Looks for the named child of the IK manager. If the child exists without a
        /// GizmoRenderTarget, it is destroyed and replaced. Object.Destroy is deferred to the end
        /// of the frame, so the old and new objects briefly share a name.
        /// </summary>
        protected GizmoRenderTarget SupportGetGizmoRenderTarget(Maid hMaid, IKManager hIKManager, bool flgLeftSide)
        {
            string pszGizmoEyeName = flgLeftSide ? GizmoEyeLName : GizmoEyeRName;

            GameObject vGO = null;
            GizmoRenderTarget hGRT = null;
            Transform hChild = hIKManager.transform.Find(pszGizmoEyeName);
            if (hChild != null)
            {
                vGO = hChild.gameObject;
                hGRT = vGO.GetComponent<GizmoRenderTarget>();
                if (hGRT == null)
                {
                    UnityEngine.Object.Destroy(vGO);
                    vGO = null;
                }
            }

            // The target transform and drawing settings are applied only when the object is
            // created; an existing gizmo is returned as it is.
            if (vGO == null)
            {
                vGO = new GameObject();
                vGO.name = pszGizmoEyeName;
                vGO.transform.SetParent(hIKManager.transform, false);
                hGRT = vGO.AddComponent<GizmoRenderTarget>();
                hGRT.ik_mgr = hIKManager;
                hGRT.target_trans = flgLeftSide ? hMaid.body0.trsEyeL : hMaid.body0.trsEyeR;
                hGRT.offsetScale = 0.2f;
                hGRT.lineRSelectedThick = 0.2f;
                hGRT.VisibleRotateX = true;
                hGRT.VisibleRotateY = true;
                hGRT.VisibleRotateZ = true;
            }

            return hGRT;
        }

        /// <summary>
        /// index is cast without a range check. The previous mode is kept in flgOldEyeLockMode.
        /// </summary>
        protected void UpdateEyeLockMode(Maid hMaid, HeadLockState hls, int index)
        {
            hls.flgOldEyeLockMode = hls.flgEyeLockMode;
            hls.flgEyeLockMode = (EEyeLockMode)index;

            // Automaticから任意モードに変わった時に基準姿勢を更新する
            if(hls.flgOldEyeLockMode == EEyeLockMode.Automatic && hls.flgEyeLockMode != EEyeLockMode.Automatic)
            {
                hls.hInitEyeLLocalRotation = new QuaternionEx(hMaid.body0.trsEyeL.localRotation);
                hls.hInitEyeRLocalRotation = new QuaternionEx(hMaid.body0.trsEyeR.localRotation);
            }
            UpdateGizmos(hMaid, hls);
        }
#endregion

        /// <summary>
        /// Resets everything except the blink-cancel flag, then applies the result: the lock goes
        /// off and the head and eyes get identity local rotations.
        /// </summary>
        public void ResetHeadLockParams(Maid hMaid)
        {
            HeadLockState hls = GetHeadLockState(hMaid);
            if (hls == null) return;

            bool flgCancelState = hls.flgCancelMabataki;
            hls.Init();
            hls.flgCancelMabataki = flgCancelState;
            UpdateHeadLockParameters(hMaid, hls);
        }

        /// <summary>
        /// Fills the single clipboard state; each copy overwrites the last.
        /// </summary>
        public void CopyHeadLockParams(Maid hMaid)
        {
            HeadLockState hls = GetHeadLockState(hMaid);
            if (hls == null) return;

            hClipboardHeadLockState.TransferFrom(hls);
        }

        /// <summary>
        /// Keeps the target's own blink-cancel flag. If the pasted lock is on, UpdateActiveState
        /// replaces the pasted reference pose with the target's current bones, then the pasted
        /// current rotations are written.
        /// </summary>
        public void PasteHeadLockParams(Maid hMaid)
        {
            HeadLockState hls = GetHeadLockState(hMaid);
            if (hls == null) return;

            bool flgCancelState = hls.flgCancelMabataki;
            hls.TransferFrom(hClipboardHeadLockState);
            hls.flgCancelMabataki = flgCancelState;
            UpdateHeadLockParameters(hMaid, hls);
        }

        /// <summary>
        /// Sets the chosen eye's scale back to 1; the other eye is left unchanged.
        /// </summary>
        public void ResetEyeScaleParams(Maid hMaid, bool left)
        {
            HeadLockState hls = GetHeadLockState(hMaid);
            if (hls == null) return;

            if(left)
            {
                hls.dScaleEyeL = 1.0f;
            }
            else
            {
                hls.dScaleEyeR = 1.0f;
            }
        }

        /// <summary>
        /// Stores one eye's scale in the single shared float clipboard.
        /// </summary>
        public void CopyEyeScaleParams(Maid hMaid, bool left)
        {
            HeadLockState hls = GetHeadLockState(hMaid);
            if (hls == null) return;

            dClipboardEyeScale = (left ? hls.dScaleEyeL : hls.dScaleEyeR);
        }

        /// <summary>
        /// Writes the clipboard scale to one eye only, whichever eye it was copied from.
        /// </summary>
        public void PasteEyeScaleParams(Maid hMaid, bool left)
        {
            HeadLockState hls = GetHeadLockState(hMaid);
            if (hls == null) return;

            if(left)
            {
                hls.dScaleEyeL = dClipboardEyeScale;
            }
            else
            {
                hls.dScaleEyeR = dClipboardEyeScale;
            }
        }
    }
}
