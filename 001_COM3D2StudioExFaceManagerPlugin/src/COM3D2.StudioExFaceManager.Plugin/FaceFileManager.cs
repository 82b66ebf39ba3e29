/*
 * Saves face-expression files and lists the saved ones for a panel. Saving renders two head-shot
 * thumbnails of a maid and adds the smaller one, plus a caller-supplied parameter buffer, as extra
 * chunks in the larger PNG. The file is written under a timestamped name to
 * PhotoModeData/MyFace(StduioEx), beneath the grandparent of the plugin DLL's folder. When
 * ShowFaceFilePanel turns from false to true, that folder is scanned and the files are grouped by
 * the category parsed from their names into hDicLoadFiles. Each FaceConfigFileInfo reads its file
 * back into textures and FaceParameters, and CloseFaceFileFolder destroys those textures. Startup
 * must run before SaveFaceConfigFile, which reaches the IK manager through the cached window
 * component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using System.Reflection;

using System.IO;

namespace COM3D2.StudioExFaceManager.Plugin
{
    public class FaceFileManager
    {
        private GameObject hPoseEditWindow;
        /// <summary>
        /// Set by InitUnityObjects; SaveFaceConfigFile reads its ik_mgr, so it must be assigned
        /// before any save.
        /// </summary>
        private PoseEditWindow hPEW;

        /// <summary>
        /// The previous and current panel states are kept so that SetShowFaceFilePanel can detect a
        /// false-to-true change.
        /// </summary>
        protected bool flgNewShowFaceFilePanel;
        protected bool flgOldShowFaceFilePanel;

        public bool ShowFaceFilePanel
        {
            get { return flgNewShowFaceFilePanel; }
            set { SetShowFaceFilePanel( value ); }
        }
        public int nSelectedIndex;
        /// <summary>
        /// Maps a category to its files, with uncategorised files under the empty-string key; null
        /// until OpenFaceFileFolder runs and again after CloseFaceFileFolder.
        /// </summary>
        public Dictionary<string, List<FaceConfigFileInfo>> hDicLoadFiles;
        public Texture2D[] phTextures;

        public FaceFileManager()
        {

        }

        public void Startup()
        {
            InitUnityObjects();
        }

        public void InitUnityObjects()
        {
            // Needs a scene object named PoseEditWindow carrying a PoseEditWindow component at the
            // time of the call.
            this.hPoseEditWindow = GameObject.Find("PoseEditWindow");
            this.hPEW = this.hPoseEditWindow.GetComponent<PoseEditWindow>();
        }

        public void SaveFaceConfigFile(Maid hMaid, byte[] pnBuf, string pszCategory, string pszName)
        {
            if(hMaid == null)
            {
                return;
            }

            // The gizmo dictionary is a non-public field, so it is read by reflection; the
            // attach-point gizmo is hidden while both thumbnails render so it is not drawn into
            // them, then its earlier visibility is restored.
            Type cIkMgrType = hPEW.ik_mgr.GetType();
            FieldInfo gizmo_dict_info = cIkMgrType.GetField("gizmo_render_dic_", BindingFlags.NonPublic | BindingFlags.Instance);
            Dictionary<IKManager.BoneType, GizmoRenderTarget> gizmo_render_dic_ = (Dictionary<IKManager.BoneType, GizmoRenderTarget>)(gizmo_dict_info.GetValue(hPEW.ik_mgr));
            GizmoRender hAttachPointGizmoRender = gizmo_render_dic_[IKManager.BoneType.ATTACHPOINT];

            bool flgAttachPointGizmoRenderVisible = hAttachPointGizmoRender.Visible;
            hAttachPointGizmoRender.Visible = false;
            // The sizes are width by height: 133x200 for the image that becomes the file itself,
            // and 66x100 for the embedded small thumbnail.
            Texture2D hThumbnailOriginalFace = GetMaidFaceThumbnail(hMaid, 133, 200);
            Texture2D hThumbnailSmallFace = GetMaidFaceThumbnail(hMaid, 66, 100);
            hAttachPointGizmoRender.Visible = flgAttachPointGizmoRenderVisible;

            byte[] pnFaceThumbnailOriginalData = hThumbnailOriginalFace.EncodeToPNG();
            byte[] pnFaceThumbnailSmallData = hThumbnailSmallFace.EncodeToPNG();
            // Only the PNG bytes are needed from here on, so the render textures are released at
            // once.
            UnityEngine.Object.Destroy(hThumbnailOriginalFace);
            UnityEngine.Object.Destroy(hThumbnailSmallFace);

            PNGChunk[] phPNGHeaders = PNGConverter.Decode(pnFaceThumbnailOriginalData);

            PNGChunk hChunkSmallFaceThumbnail = new PNGChunk(PNGChunk.PNGChunkHeader_SmallThumbnail, pnFaceThumbnailSmallData, false);
            PNGChunk hChunkFaceParametersData = new PNGChunk(PNGChunk.PNGChunkHeader_FaceParameters, pnBuf, true);

            int i;
            // The new chunk list is two longer. Every chunk except the last is copied, then the
            // small thumbnail and the parameters follow, and the original final chunk (IEND in a
            // standard PNG) stays last. With 3 decoded chunks, the loop copies indices 0 and 1 and
            // leaves i at 2; the new chunks go to 2 and 3 and the old last chunk to 4.
            PNGChunk[] phNewPNGHeaders = new PNGChunk[phPNGHeaders.Length + 2];
            for (i = 0; i < (phPNGHeaders.Length - 1); i++)
            {
                phNewPNGHeaders[i] = phPNGHeaders[i];
            }

            phNewPNGHeaders[i] = hChunkSmallFaceThumbnail;
            phNewPNGHeaders[i + 1] = hChunkFaceParametersData;
            phNewPNGHeaders[i + 2] = phPNGHeaders[phPNGHeaders.Length - 1];

            byte[] pnNewPNGData = PNGConverter.Encode(phNewPNGHeaders);

            string pszFilePath = GetMaidFaceFilePath(pszCategory, pszName);
            string pszFileDir = Path.GetDirectoryName(pszFilePath);

            // The folder is created on first save; a failure here is outside the try and
            // propagates to the caller.
            if(Directory.Exists(pszFileDir) == false)
            {
                Directory.CreateDirectory(pszFileDir);
            }

            try
            {
                // Write errors are only logged, so the caller gets no signal that the save failed.
                File.WriteAllBytes(pszFilePath, pnNewPNGData);
            }
            catch(Exception e2)
            {
                Debug.Log(string.Format("[StudioEx Face Manager]: 表情設定ファイルの出力に失敗しました。\n{0}", e2));
            }
        }

        protected string GetMaidFaceFilePath(string namePrimary, string nameSecondary)
        {
            // Underscores in the category and name become full-width underscores because '_' is
            // the field separator that OpenFaceFileFolder splits on. Category "a_b" and name "x"
            // give Face_a＿b_x_<yyyyMMddHHmmss>.face.png. The timestamp has one-second resolution,
            // so two saves with equal names within a second write the same path.
            string pszFileName = String.Format("Face_{0}_{1}_{2}.face.png", namePrimary.Replace('_', '＿'), nameSecondary.Replace('_', '＿'), DateTime.Now.ToString("yyyyMMddHHmmss"));
            string pszFilePath = Path.Combine(GetMaidFaceFolderPath(), pszFileName);

            return pszFilePath;
        }

        protected string GetMaidFaceFolderPath()
        {
            string pszSaveFileFolder = Path.Combine("PhotoModeData", "MyFace(StduioEx)");
            // The location is derived from the executing DLL's path: its folder, that folder's
            // parent, then that parent's parent, joined with PhotoModeData/MyFace(StduioEx).
            string pstrDllPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string pszDllFolder = Path.GetDirectoryName(pstrDllPath);
            string pszPluginFolder = Path.GetDirectoryName(pszDllFolder);
            string pszManagedFolder = Path.GetDirectoryName(pszPluginFolder);

            string pszMaidThumbnailPath = Path.Combine(pszManagedFolder, pszSaveFileFolder);

            return pszMaidThumbnailPath;
        }

        protected Texture2D GetMaidFaceThumbnail(Maid hMaid, int width, int height)
        {
            Texture2D hThumbnail = null;
            // The camera is placed relative to the "Bip01 HeadNub" bone; if that bone is not
            // found, no render happens and null is returned.
            Transform hNeck = CMT.SearchObjName(hMaid.body0.m_Bones.transform, "Bip01 HeadNub", true);
            ThumShot hThumShot = GameMain.Instance.ThumCamera.GetComponent<ThumShot>();

            if(hNeck != null)
            {
                Camera hCamera = hThumShot.gameObject.GetComponent<Camera>();

                // The shared thumbnail camera is disabled and given a 14° field of view. It is
                // moved to an offset from the bone and rotated 90° about x and z relative to the
                // bone's rotation.
                hCamera.enabled = false;
                hCamera.fieldOfView = 14f;
                hThumShot.transform.position = hNeck.TransformPoint(hNeck.localPosition + new Vector3(0.31f, 1.07f, 0f));
                hThumShot.transform.rotation = hNeck.rotation * Quaternion.Euler(90f, 0f, 90f);

                var size = new Size<int>(width, height);
                // The target has a 24-bit depth buffer and 8x anti-aliasing; a second same-sized
                // texture without depth is also passed to RenderThum.
                var target_tex = new RenderTexture(size.width, size.height, 24, RenderTextureFormat.ARGB32);
                target_tex.filterMode = FilterMode.Bilinear;
                target_tex.antiAliasing = 8;
                var tmp_render_tex = new RenderTexture(target_tex.width, target_tex.height, 0, RenderTextureFormat.ARGB32);

                hThumbnail = hThumShot.RenderThum(hCamera, target_tex, tmp_render_tex, size, false);
            }

            return hThumbnail;
        }

        /// <summary>
        /// Only a false-to-true change rescans the folder; setting true twice, or setting false,
        /// just updates the flags and does not call CloseFaceFileFolder.
        /// </summary>
        public void SetShowFaceFilePanel( bool state )
        {
            flgOldShowFaceFilePanel = flgNewShowFaceFilePanel;
            flgNewShowFaceFilePanel = state;

            if(flgOldShowFaceFilePanel == false && flgNewShowFaceFilePanel == true)
            {
                OpenFaceFileFolder();
            }
        }

        public void OpenFaceFileFolder()
        {
            string pszFileFolder = GetMaidFaceFolderPath();

            if(Directory.Exists(pszFileFolder) == false)
            {
                Directory.CreateDirectory(pszFileFolder);
            }

            // Only names ending in .face.png are read; every match is fully loaded by the
            // FaceConfigFileInfo constructor.
            List<string> hListLoadFilesPath = Directory.GetFiles(pszFileFolder, "*.face.png").ToList();

            hDicLoadFiles = new Dictionary<string, List<FaceConfigFileInfo>>();
            foreach(string filepath in hListLoadFilesPath)
            {
                // Only ".png" is stripped, so "Face_cat_name_ts.face" splits into Face, cat, name
                // and "ts.face". Index 1 is the category and index 2 is the name. A two-part name
                // such as "Face_name" has an empty category, and a name without '_' leaves both
                // empty.
                string pszFileName = Path.GetFileNameWithoutExtension(filepath);
                string[] pszFileNameSplit = pszFileName.Split('_');
                string pszCategory = string.Empty;
                string pszName = string.Empty;

                if(pszFileNameSplit.Length > 2)
                {
                    pszCategory = pszFileNameSplit[1].Trim();
                    pszName = pszFileNameSplit[2].Trim();
                }
                else
                {
                    if(pszFileNameSplit.Length == 2)
                    {
                        pszCategory = string.Empty;
                        pszName = pszFileNameSplit[1].Trim();
                    }
                }

                if(hDicLoadFiles.ContainsKey(pszCategory))
                {
                    hDicLoadFiles[pszCategory].Add(new FaceConfigFileInfo(pszName, filepath));
                }
                else
                {
                    List<FaceConfigFileInfo> hTmpList = new List<FaceConfigFileInfo>();
                    hTmpList.Add(new FaceConfigFileInfo(pszName, filepath));
                    hDicLoadFiles.Add(pszCategory, hTmpList);
                }
            }
        }

        /// <summary>
        /// Requires a prior OpenFaceFileFolder, since it enumerates hDicLoadFiles without a null
        /// check.
        /// </summary>
        public void CloseFaceFileFolder()
        {
            foreach(List<FaceConfigFileInfo> hList in hDicLoadFiles.Values)
            {
                foreach(FaceConfigFileInfo hInfo in hList)
                {
                    UnityEngine.Object.Destroy(hInfo.hSmallThumb);
                    UnityEngine.Object.Destroy(hInfo.hOriginalThumb);
                }
            }
            hDicLoadFiles = null;
        }
    }

    /// <summary>
    /// Reads one saved face file at construction. It loads the embedded small thumbnail and face
    /// parameters from their chunks and decodes the whole file as the large thumbnail; a field
    /// stays null when its chunk is missing.
    /// </summary>
    public class FaceConfigFileInfo
    {
        public string pszName;
        public string pszFilePath;

        public Texture2D hSmallThumb;
        public Texture2D hOriginalThumb;

        public FaceParameters hFaceParam;

        public FaceConfigFileInfo(string name, string path)
        {
            pszName = name;
            pszFilePath = path;
            hSmallThumb = null;
            hOriginalThumb = null;
            hFaceParam = null;

            byte[] pnBuf = File.ReadAllBytes(pszFilePath);
            PNGChunk[] phPNGChunks = PNGConverter.Decode(pnBuf);
            foreach(PNGChunk c in phPNGChunks)
            {
                if(c.HeaderCheck(PNGChunk.PNGChunkHeader_SmallThumbnail))
                {
                    // The 1x1 size is a placeholder; LoadImage resizes the texture to the decoded
                    // image.
                    hSmallThumb = new Texture2D(1, 1);
                    hSmallThumb.LoadImage(c.Data);
                    hSmallThumb.wrapMode = TextureWrapMode.Clamp;
                }
                else if(c.HeaderCheck(PNGChunk.PNGChunkHeader_FaceParameters))
                {
                    hFaceParam = new FaceParameters(c.DecodeData);
                }
            }

            hOriginalThumb = new Texture2D(1, 1);
            // The complete file bytes, extra chunks included, are given to LoadImage as the large
            // image.
            hOriginalThumb.LoadImage(pnBuf);
            hOriginalThumb.wrapMode = TextureWrapMode.Clamp;
        }
    }
}
