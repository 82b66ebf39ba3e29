/*
 * Tracks which character is selected in the game's placement window, reaching that window's
 * non-public members through reflection, and also holds the XML settings, the hotkey test, the
 * gear-menu button and a PNG chunk reader and writer. MaidSelector resolves its reflection handles
 * in Startup. Each call to CorrectCurrentData then rebuilds the token array when the character
 * count changes, or finds the selected position again by GUID. Next/previous selection and the
 * name lookups read that array. StudioExFaceManagerConfig loads or creates its XML file beside the
 * executing assembly, with a KeyConfig serialized inside it. PNGConverter splits a buffer into
 * PNGChunk records up to the end chunk and writes them back, with CompressedBinary deflating chunk
 * payloads and CRC32 giving each chunk its checksum.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

namespace COM3D2.StudioExFaceManager.Plugin
{
    /// <summary>
    /// Keeps a snapshot array of tokens for the characters held by CharacterMgr, plus the selected
    /// position in that array. The getters below treat a position of -1 as "no maid selected".
    /// </summary>
    public class MaidSelector
    {
        #region Variables
        /// <summary>
        /// Assigned only by Startup, so it stays null until Startup has run.
        /// </summary>
        public static MaidSelector    Instance;
        /// <summary>
        /// Returns the live array reference; the empty setter ignores assignments, so only
        /// CorrectCurrentData replaces the array.
        /// </summary>
        public MaidSelector.MaidToken[]   MaidsOnStudio { get { return this.phMaids; } private set { } }
        public string    CurrentMaidName      { get { return this.GetCurrentSelectedMaidName(); } private set { } }
        /// <summary>
        /// Reads the placement window's checkbox directly, so it needs hPW to be non-null, which
        /// holds only after InitUnityObjects found the window.
        /// </summary>
        public bool      CurrentVisibleButtonState { get { return this.hPW.VisibleCheckButton.check; } private set { } }

        protected MaidSelector.MaidToken[] phMaids;
        /// <summary>
        /// -1 when the window's selection matches no token, for example while a man is selected.
        /// </summary>
        protected int                      nCurrentSelectedIndex;
        protected string                   pszCurrentSelectedGUID;
        /// <summary>
        /// Number of active window entries not found in the token array, derived in
        /// CorrectCurrentData and used to detect count changes.
        /// </summary>
        protected int                      nCurrentManCount;

        /// <summary>
        /// Together with the next field, holds the last two states passed to
        /// UpdateVisibleToggleButton, so work is done only when the state flips.
        /// </summary>
        protected bool                     flgNewVisibleButtonState;
        protected bool                     flgOldVisibleButtonState;

        /// <summary>
        /// The reflection handles below stay null when the window object or the member is not
        /// found, and every Forced_ method checks for null before use.
        /// </summary>
        protected PlacementWindow     hPW;
        protected PhotoWindowManager  hPWM;
        protected MethodInfo          hMethodSetSelectMaid;
        protected FieldInfo           hFieldSelectMaid;
        protected FieldInfo           hFieldActiveMaidList;

        protected PoseEditWindow      hPEW;
        protected FieldInfo           hFieldIKManager;

        /// <summary>
        /// Resolved only when ik_mgr_ was found on the pose edit window.
        /// </summary>
        protected FieldInfo           hFieldBoneDic;
        protected FieldInfo           hFieldSortedBoneDic;
        protected FieldInfo           hFieldFingerBlend;

        public delegate void SyncMaidList(MaidSelector.MaidToken[] tokens);
        /// <summary>
        /// Called with the new array after each rebuild in CorrectCurrentData; null means nobody
        /// listens.
        /// </summary>
        public SyncMaidList FuncSyncMaidList;

        #endregion

        #region Constructor & Destructor
        public MaidSelector()
        {
            // Only resets fields and does no Unity lookups, so every handle stays null until
            // Startup is called.
            this.Init();
        }
        #endregion

        #region Functions
        public void Init()
        {
            phMaids                = new MaidToken[0];
            nCurrentSelectedIndex  = -1;
            pszCurrentSelectedGUID = string.Empty;
            nCurrentManCount       = 0;
            flgNewVisibleButtonState = false;
            flgOldVisibleButtonState = false;

            hPW                 = null;
            hPWM                = null;
            hMethodSetSelectMaid= null;
            hFieldSelectMaid    = null;
            hFieldActiveMaidList= null;

            hPEW                = null;
            hFieldIKManager     = null;

            FuncSyncMaidList    = null;
        }

        /// <summary>
        /// Order matters: Init clears the state, InitUnityObjects resolves the handles, and only
        /// then is Instance published, so code reading Instance sees resolved handles.
        /// </summary>
        public void Startup()
        {
            this.Init();
            this.InitUnityObjects();
            MaidSelector.Instance = this;
        }

        public void CorrectCurrentData()
        {
            // A non-null result means hFieldSelectMaid was resolved, which happens only after the
            // placement window was found, so hPW is usable below. A busy maid leaves all state
            // unchanged until a later call.
            var selected = this.Forced_SelectMaid();
            if (selected == null || selected.IsBusy)
            {
                return;
            }

            // The previous GUID is kept for the else branch, which searches only when the
            // selection changed.
            var prev_guid  = this.pszCurrentSelectedGUID;
            this.pszCurrentSelectedGUID = this.Forced_SelectMaid().status.guid;
            var charaMgr   = GameMain.Instance.CharacterMgr;
            var num_actmaid= this.hPW.GetActiveMaidCount();

            // Rebuild test. With 5 active entries and 3 tokens, the man count becomes 2. A later
            // call with 5 active entries gives 5-2 == 3 and skips the rebuild. With 6 active
            // entries, 6-2 == 4 differs from 3 and the array is rebuilt.
            if (num_actmaid - this.nCurrentManCount != this.MaidsOnStudio.Length)
            {
                // Reset before rebuilding, so the index stays -1 when the selected GUID belongs to
                // no maid in CharacterMgr.
                this.nCurrentSelectedIndex    = -1;
                this.nCurrentManCount         = 0;
                var list_maid = new List<MaidToken>();
                // Every CharacterMgr slot is visited and empty slots are skipped, but each token
                // keeps its slot number. With slots 0 and 2 filled, the tokens hold nIndex 0 and 2
                // at array positions 0 and 1.
                for (int i = 0; i < charaMgr.GetMaidCount(); i++)
                {
                    var maid = charaMgr.GetMaid(i);
                    if (maid != null)
                    {
                        MaidToken token = new MaidToken(i, maid);
                        list_maid.Add(token);
                        if (maid.status.guid == this.pszCurrentSelectedGUID)
                        {
                            // Stores the array position (Count - 1), not the slot number i; nIndex
                            // keeps the slot.
                            this.nCurrentSelectedIndex = list_maid.Count - 1;
                        }
                    }
                }
                this.phMaids = list_maid.ToArray();
                // Recomputed from the new array length, so a repeated call with unchanged counts
                // passes the test above without rebuilding.
                this.nCurrentManCount = num_actmaid - this.MaidsOnStudio.Length;
                UnityEngine.Debug.Log(string.Format("[MaidSelector]: MaidCount = {0} / {1} + {2}", num_actmaid, this.MaidsOnStudio.Length, this.nCurrentManCount));

                if (this.FuncSyncMaidList != null)
                {
                    // The listener receives the same array object that phMaids now holds.
                    this.FuncSyncMaidList(this.MaidsOnStudio);
                }
            }
            else
            {
                // Same count but a new selection: a linear search by GUID, where the last match
                // wins and no match leaves -1.
                if (prev_guid != this.pszCurrentSelectedGUID)
                {
                    this.nCurrentSelectedIndex = -1;
                    for (int i = 0; i < this.MaidsOnStudio.Length; i++)
                    {
                        if (this.MaidsOnStudio[i].pszGUID == this.pszCurrentSelectedGUID)
                        {
                            this.nCurrentSelectedIndex = i;
                        }
                    }
                }
            }
        }

        // リフレクションインスタンス
        public void InitUnityObjects()
        {
            // NonPublic is needed because the members looked up by name below are fields and
            // methods named like private members of the game's classes.
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

            // GameObject.Find returns null when no active object has this name, and then every
            // placement-window handle stays null.
            UnityEngine.GameObject hPWObj  = UnityEngine.GameObject.Find("PlacementWindow");
            if (hPWObj != null)
            {   // アタッチ
                this.hPW                   = hPWObj.GetComponent<PlacementWindow>();
                // SetSelectMaid(Maid maid)
                Type typePW                = this.hPW.GetType();
                this.hMethodSetSelectMaid  = typePW.GetMethod("SetSelectMaid", flags);
                this.hFieldActiveMaidList  = typePW.GetField("active_maid_list_", flags);

                // Maid hPWM.select_maid_ (PhotoWindowManager)
                this.hPWM                  = this.hPW.mgr;
                // The manager is taken from the window's mgr, and select_maid_ is read from that
                // manager's type.
                Type typePWM               = this.hPWM.GetType();
                this.hFieldSelectMaid      = typePWM.GetField("select_maid_", flags);
            }

            UnityEngine.GameObject hPEWObj = UnityEngine.GameObject.Find("PoseEditWindow");
            if (hPEWObj != null)
            {   // アタッチ
                this.hPEW                  = hPEWObj.GetComponent<PoseEditWindow>();
                Type typePEW               = this.hPEW.GetType();
                // IKManager hPEW.ik_mgr_ (PoseEditWindow)
                this.hFieldIKManager       = typePEW.GetField("ik_mgr_", flags);
            }

            // These handles come from the IKManager type, not from an instance, so they apply to
            // whatever IKManager Forced_IKManager returns later.
            if (this.hFieldIKManager != null)
            {   // アタッチ
                Type typeIKM               = typeof(IKManager);
                this.hFieldBoneDic         = typeIKM.GetField("bone_dic_", flags);
                this.hFieldSortedBoneDic   = typeIKM.GetField("sort_bone_list_", flags);
                this.hFieldFingerBlend     = typeIKM.GetField("finger_blend_", flags);
            }
        }

        // 現在セットされているMaidを返す
        public Maid Forced_SelectMaid()
        {
            Maid hMaid = null;
            if (this.hFieldSelectMaid != null)
            {
                // Reads the field at call time, so the result follows the window's current
                // selection, not the token array.
                hMaid = (Maid)this.hFieldSelectMaid.GetValue(this.hPWM);
            }
            return hMaid;
        }


        public void Forced_SetSelectMaid(Maid hMaid)
        {
            if (this.hMethodSetSelectMaid != null)
            {
                // Invoke takes the arguments as an array; a single-element Maid array supplies the
                // one Maid parameter.
                this.hMethodSetSelectMaid.Invoke(this.hPW, new Maid[1] {hMaid} );
            }
        }

        // 現在のMaidのIKManagerを返す
        public IKManager Forced_IKManager()
        {
            IKManager hIK = null;
            if (this.hFieldIKManager != null)
            {
                // Returns null when the pose edit window or its field was not found.
                hIK = (IKManager)this.hFieldIKManager.GetValue(this.hPEW);
            }
            return hIK;
        }

        // 現在のMaidのカスタムボーンデータを返す
        public Dictionary<IKManager.BoneType, KeyValuePair<IKManager.BoneSetType, GameObject>> Forced_IKManager_BoneDic()
        {
            // Returns null when the IK manager or the field handles are unavailable.
            Dictionary<IKManager.BoneType, KeyValuePair<IKManager.BoneSetType, GameObject>> dic = null;
            var hIK = this.Forced_IKManager();
            if (this.hFieldFingerBlend != null && hIK != null)
            {
                dic = (Dictionary<IKManager.BoneType, KeyValuePair<IKManager.BoneSetType, GameObject>>)this.hFieldBoneDic.GetValue(hIK);
            }
            return dic;
        }

        // 現在のMaidのカスタムボーンデータ(表示順のデータ)を返す
        public List<KeyValuePair<IKManager.BoneType, GameObject>> Forced_IKManager_SortedBoneDic()
        {
            // Same null rules as the dictionary getter above, read from the sort_bone_list_ field.
            List<KeyValuePair<IKManager.BoneType, GameObject>> list = null;
            var hIK = this.Forced_IKManager();
            if (this.hFieldFingerBlend != null && hIK != null)
            {
                list = (List<KeyValuePair<IKManager.BoneType, GameObject>>)this.hFieldSortedBoneDic.GetValue(hIK);
            }
            return list;
        }

        // 現在のMaidのFingerBlendを返す
        public FingerBlend Forced_IKManager_FingerBlend()
        {
            // Returns null when no IK manager is available or the handle is missing.
            FingerBlend blend = null;
            var hIk = this.Forced_IKManager();
            if (this.hFieldFingerBlend != null && hIk != null)
            {
                blend = (FingerBlend)this.hFieldFingerBlend.GetValue(hIk);
            }
            return blend;
        }

        // 次のMaidを選択
        public void SelectNextMaid()
        {
            if (this.MaidsOnStudio.Length != 0)
            {
                // Wraps around at the end of the array. From -1 (no selection) the next index is
                // 0; with 3 tokens, index 2 goes to 0.
                this.nCurrentSelectedIndex = (this.nCurrentSelectedIndex + 1) % this.MaidsOnStudio.Length;
                this.ChangeSelectedMaid();
            }
        }

        // 前のMaidを選択
        public void SelectPrevMaid()
        {
            if (this.MaidsOnStudio.Length != 0)
            {
                // Adding Length keeps the left operand of % non-negative, since C# % keeps the
                // sign of its left operand. With 3 tokens, 0 goes to (−1+3)%3 = 2, and -1 goes to
                // (−2+3)%3 = 1.
                this.nCurrentSelectedIndex = ((this.nCurrentSelectedIndex - 1) + this.MaidsOnStudio.Length) % this.MaidsOnStudio.Length;
                this.ChangeSelectedMaid();
            }
        }

        // 現在選択しているMaidに強制的に切り替える
        protected void ChangeSelectedMaid()
        {
            // Callers reach here only with a non-empty array and an index already wrapped into
            // range.
            if (this.hMethodSetSelectMaid != null)
            {
                // Looks up the maid again by slot number in CharacterMgr instead of using the
                // stored hMaid, so the current slot occupant is what gets selected.
                var maid = GameMain.Instance.CharacterMgr.GetMaid(this.MaidsOnStudio[this.nCurrentSelectedIndex].nIndex);
                this.hMethodSetSelectMaid.Invoke(this.hPW, new Maid[1] { maid } );
            }
        }

        public Maid GetCurrentSelectedMaid()
        {
            // Returns null for an empty array or while the selection matches no token.
            if (this.MaidsOnStudio.Length == 0 || this.nCurrentSelectedIndex < 0)
            {
                return null;
            }
            return this.MaidsOnStudio[ this.nCurrentSelectedIndex ].hMaid;
        }

        public string GetCurrentSelectedMaidName()
        {
            if (this.MaidsOnStudio.Length == 0)
            {
                // Placeholder text when no tokens exist.
                return "---";
            }
            else if (this.nCurrentSelectedIndex < 0)
            {
                // Label shown while the window's selection matches no maid token, which the label
                // text describes as a man being selected.
                return "男を選択中";
            }
            return this.MaidsOnStudio[ this.nCurrentSelectedIndex ].pszName;
        }

        public string GetCurrentSelectedMaidGUID()
        {
            if (this.MaidsOnStudio.Length == 0 || this.nCurrentSelectedIndex < 0)
            {
                return string.Empty;
            }
            return this.MaidsOnStudio[ this.nCurrentSelectedIndex ].pszGUID;
        }

        public string CurrentSelectMaidIndexTitle()
        {
            // The position is shown one-based, so no selection with 3 tokens gives "0/3".
            string retValue = string.Format("{0}/{1}", this.nCurrentSelectedIndex + 1, this.MaidsOnStudio.Length);
            return retValue;
        }

        public void SetAxisVisibleType(WindowPartsTransform.AxisVisibleType type)
        {
            if (this.hPW != null)
            {
                // The value is set before the callbacks run, so each listener reads the new type;
                // listeners run in list order.
                this.hPW.PartsTransForm.axis_visible_type = type;
                if (this.hPW.PartsTransForm.onChangeAxisVisibleType != null)
                {
                    for (int i = 0; i < this.hPW.PartsTransForm.onChangeAxisVisibleType.Count; i++)
                    {
                        this.hPW.PartsTransForm.onChangeAxisVisibleType[i]();
                    }
                }
            }
        }

        public void UpdateVisibleToggleButton(bool state)
        {
            // The flags are shifted before comparing. Calling with true twice applies only the
            // first call, because the second finds old == new.
            this.flgOldVisibleButtonState = this.flgNewVisibleButtonState;
            this.flgNewVisibleButtonState = state;
            if (this.hPW != null && this.flgOldVisibleButtonState != this.flgNewVisibleButtonState)
            {
                this.hPW.VisibleCheckButton.check = this.flgNewVisibleButtonState;
                var hMaid = this.Forced_SelectMaid();
                if (hMaid != null)
                {
                    // Scaling the first child to zero hides the model without deactivating its
                    // object, and Vector3.one restores it.
                    this.hPW.mgr.select_maid.gameObject.transform.GetChild(0).localScale = this.flgNewVisibleButtonState ? Vector3.one : Vector3.zero;
                }
            }
        }

        // カメラを選択中のメイドに向け直す
        public void SetCameraFocus()
        {
            if (this.hPW != null)
            {
                // Does nothing when the placement window was not found.
                this.hPW.OnClickCameraFocus();
            }
        }

        public void FlipMaidPose()
        {
            var hIK = this.Forced_IKManager();
            if (hIK != null)
            {
                // Mirrors the pose through the current IK manager, or does nothing when none is
                // available.
                hIK.Flip();
            }
        }

        public IKManager GetCurrentIKManager()
        {
            return this.Forced_IKManager();
        }

        #endregion

        #region Classes
        /// <summary>
        /// A snapshot taken at rebuild time: nIndex is the CharacterMgr slot, and the name joins
        /// last and first name with no separator.
        /// </summary>
        public class MaidToken
        {
            public int    nIndex;
            public string pszName;
            public string pszGUID;
            public Maid   hMaid;

            public MaidToken(int index, Maid maid)
            {
                this.nIndex = index;
                this.pszName = maid.status.lastName + maid.status.firstName;
                this.pszGUID = maid.status.guid;
                this.hMaid = maid;
            }
        }

        #endregion
    }

    #region CONFIG_XML

    /// <summary>
    /// Each public field maps to the named XML element. Elements missing from a file keep the
    /// constructor defaults, because XmlSerializer creates the object with the parameterless
    /// constructor before filling it.
    /// </summary>
    [XmlRoot("StudioExFaceManager")]
    public class StudioExFaceManagerConfig
    {
        #region Variables
        [XmlElement("PluginVersion")]
        public string    pszVersion;

        [XmlElement("ShowPanel")]
        public bool      flgShowOnStartup;

        [XmlElement("PanelPosition")]
        public string    pszPanelPosition;

        [XmlElement("LoadPanelOnLeft")]
        public bool      flgLoadPanelOnLeft;

        [XmlElement("ShowWindowKey")]
        public KeyConfig hKeyShowWindow;
        #endregion

        /// <summary>
        /// Defaults used for a new file and whenever loading fails; the window key defaults to
        /// Ctrl+T.
        /// </summary>
        public StudioExFaceManagerConfig()
        {
            this.pszVersion          = "StudioEx Face Manager Ver 1.3.1.0";
            this.flgShowOnStartup    = false;
            this.pszPanelPosition    = string.Empty;
            this.flgLoadPanelOnLeft  = true;
            this.hKeyShowWindow      = new KeyConfig(KeyCode.T, true, false, false);
        }

        /// <summary>
        /// Builds &lt;assembly folder&gt;/Config/StudioExFaceManager.xml, so the file follows the
        /// plugin DLL wherever it is loaded from.
        /// </summary>
        public static string GetConfigFilepath()
        {
            string path     = "Config";
            string filename = "StudioExFaceManager.xml";
            var loc = System.Reflection.Assembly.GetExecutingAssembly().Location;
            var d   = System.IO.Path.GetDirectoryName(loc);
            string fullpath = Path.Combine(d, path, filename);
            return fullpath;
        }

        /// <summary>
        /// A null or empty debugpath selects the default path.
        /// </summary>
        public static StudioExFaceManagerConfig LoadXML(string debugpath)
        {
            var path = GetConfigFilepath();
            if (debugpath != null && debugpath != string.Empty)
            {
                path = debugpath;
            }

            var config = new StudioExFaceManagerConfig();
            // UTF8Encoding(false) writes no byte-order mark.
            var enc = new System.Text.UTF8Encoding(false);

            var isExists = System.IO.File.Exists(path);
            if (!isExists)
            {
                // A missing file is created with the defaults and those defaults are returned; a
                // write failure is only logged.
                try
                {   // 設定条件ファイルの出力
                    var d = System.IO.Path.GetDirectoryName(path);
                    System.IO.Directory.CreateDirectory(d);
                    config.WriteXML(path, enc);
                }
                catch(Exception e)
                {
                    UnityEngine.Debug.Log(string.Format("[StudioEx Face Manager]: 設定条件ファイルの出力に失敗しました\n" + e.ToString()));
                }
            }
            else
            {
                try
                {   // 設定条件ファイルの読み込み
                    XmlSerializer     serializer = new XmlSerializer(typeof(StudioExFaceManagerConfig));
                    // config is replaced only when deserialization succeeds, so a broken file logs
                    // an error and the defaults from above are returned.
                    using (FileStream filestream = new FileStream(path, FileMode.Open))
                    {
                        config = (StudioExFaceManagerConfig)(serializer.Deserialize(filestream));
                        filestream.Close();
                    }
                }
                catch(Exception e)
                {
                    UnityEngine.Debug.Log(string.Format("[StudioEx Face Manager]: 設定条件ファイルの読込に失敗しました\n" + e.ToString()));
                }
            }
            return config;
        }

        /// <summary>
        /// Public entry point: creates the folder, then writes, and turns any failure into a log
        /// line instead of an exception.
        /// </summary>
        public void WriteXML()
        {
            var enc = new System.Text.UTF8Encoding(false);
            var path = GetConfigFilepath();
            try
            {
                var d = System.IO.Path.GetDirectoryName(path);
                System.IO.Directory.CreateDirectory(d);
                this.WriteXML(path, enc);
            }
            catch(Exception e)
            {
                UnityEngine.Debug.Log(string.Format("[StudioEx Face Manager]: 設定条件ファイルの出力に失敗しました\n" + e.ToString()));
            }
            return;
        }

        /// <summary>
        /// Throws on failure; both callers wrap it in try/catch. FileMode.Create truncates an
        /// existing file.
        /// </summary>
        protected void WriteXML(string path, System.Text.Encoding enc)
        {
            XmlSerializer     serializer = new XmlSerializer(typeof(StudioExFaceManagerConfig));
            using (FileStream filestream = new FileStream(path, FileMode.Create))
            {
                //書き込むファイルを開く
                System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
                settings.Encoding     = enc;
                settings.Indent       = true;
                settings.OmitXmlDeclaration = false; // XML宣言を書き込む
                // The XmlWriter takes its encoding and indentation from settings instead of the
                // stream.
                System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(filestream, settings);

                // 名前空間を空にする
                System.Xml.Serialization.XmlSerializerNamespaces namespace_ =
                 new System.Xml.Serialization.XmlSerializerNamespaces(); 
                // Mapping the empty prefix to the empty namespace keeps XmlSerializer from adding
                // its default xsi and xsd declarations to the root element.
                namespace_.Add(string.Empty, string.Empty); 

                //シリアル化し、XMLファイルに保存する
                serializer.Serialize(xmlWriter, this, namespace_);
                //ファイルを閉じる
                xmlWriter.Close();
                // The writer is closed first so its buffered output reaches the stream before the
                // stream closes.
                filestream.Close();
            }
        }
    }

    #endregion

    #region KEY_CONFIG

    /// <summary>
    /// A key combination stored inside the config XML; the parameterless constructor is what
    /// XmlSerializer uses.
    /// </summary>
    public class KeyConfig
    {
        #region Variables
        [XmlElement("Code")]
        public KeyCode flgKeyCode;

        [XmlElement("Ctrl")]
        public bool    flgEnableCtrl;

        [XmlElement("Shift")]
        public bool    flgEnableShift;

        [XmlElement("Alt")]
        public bool    flgEnableAlt;
        #endregion

        public KeyConfig()
        {
            this.flgKeyCode     = KeyCode.None;
            this.flgEnableCtrl  = false;
            this.flgEnableShift = false;
            this.flgEnableAlt   = false;
        }

        public KeyConfig(KeyCode code, bool ctrl, bool shift, bool alt)
        {
            this.flgKeyCode     = code;
            this.flgEnableCtrl  = ctrl;
            this.flgEnableShift = shift;
            this.flgEnableAlt   = alt;
        }

        public bool CheckKeyDown()
        {
            // Input.GetKey is true on every frame the key is held, so this stays true for as long
            // as the whole combination is held.
            bool flg = UnityEngine.Input.GetKey(this.flgKeyCode) && this.CheckBindingKeyState();
            return flg;
        }

        protected bool CheckBindingKeyState()
        {
            // Each modifier must match exactly: when it is enabled, either the left or the right
            // key must be down; when it is disabled, both must be up.
            bool ctrl  = this.flgEnableCtrl  ? UnityEngine.Input.GetKey(KeyCode.RightControl)  || UnityEngine.Input.GetKey(KeyCode.LeftControl)  : !UnityEngine.Input.GetKey(KeyCode.RightControl)  && !UnityEngine.Input.GetKey(KeyCode.LeftControl);
            bool shift = this.flgEnableShift ? UnityEngine.Input.GetKey(KeyCode.RightShift)    || UnityEngine.Input.GetKey(KeyCode.LeftShift)    : !UnityEngine.Input.GetKey(KeyCode.RightShift)    && !UnityEngine.Input.GetKey(KeyCode.LeftShift);
            bool alt   = this.flgEnableAlt   ? UnityEngine.Input.GetKey(KeyCode.RightAlt)      || UnityEngine.Input.GetKey(KeyCode.LeftAlt)      : !UnityEngine.Input.GetKey(KeyCode.RightAlt)      && !UnityEngine.Input.GetKey(KeyCode.LeftAlt);

            // For a Ctrl+T setting, Ctrl+Shift+T fails because shift is not enabled but is
            // pressed.
            if (ctrl && shift && alt)
            {
                return true;
            }
            return false;
        }
    }

    #endregion


    /// <summary>
    /// Registers one gear-menu button and recolours its frame to show whether the panel is active.
    /// </summary>
    public class GearManager
    {
        #region Variables
        public bool Active { get { return this.flgActiveGearMenu; } private set {} }
        public bool flgActiveGearMenu;
        public GameObject hGearIcon;
        protected readonly string pszGearMenuName = "StudioExFaceManager";
        /// <summary>
        /// Compressed, base64-encoded icon image, unpacked by CompressedBase64.Decode when the
        /// button is registered.
        /// </summary>
        protected readonly string pszGearPNGImage = "6wzwc+flkuJiYGDg9fRwCQLSCiDMwQQk/0i8XQykJEtcI0qC89NKyhOLUhkcU/KTUhU8cxPTU4NSE1MqC0+m2gAVlXm6OIZU3Er68/+/PbMuozBz78EVrIvFAvgiHqyZM0fG5tUyn5lNK9mUOk6zdLx5wKeUov6Yi0EsZmGjPMPVBFPB4BqLpUo2CzvVLzR0FbJeN+BTSgoSvMbSHPo4gEPpT+oZDv11E5NFwy8t2Mkv4X7bdbFYT9QBBoEEhgM62n9jgtW5gS5g8HT1c1nnlNAEAA==";
        protected Color hActiveFrameColor = new Color(0.6f, 0.0f, 1.0f, 1.0f);
        protected Color hNonActiveFrameColor = Color.black;
        #endregion

        #region Functions
        public bool RegistGearMenu(UnityInjector.PluginBase hPlugin, System.Action<UnityEngine.GameObject> hAction)
        {
            // Registers at most once; later calls return the stored flag without adding another
            // button.
            if (!this.flgActiveGearMenu)
            {
                var img = CompressedBase64.Decode(this.pszGearPNGImage);
                this.hGearIcon = GearMenu.Buttons.Add(this.pszGearMenuName, hPlugin, img, hAction);
                if (this.hGearIcon != null)
                {
                    // The frame starts black whatever the requested state is; SetGearFrameColor
                    // changes it later.
                    GearMenu.Buttons.SetFrameColor(this.hGearIcon, Color.black);
                }
                // Success is judged only by whether Add returned a button object.
                this.flgActiveGearMenu = (this.hGearIcon != null);
            }
            return this.flgActiveGearMenu;
        }

        public void SetGearFrameColor(bool active)
        {
            // Does nothing before a successful registration, since hGearIcon is unset then.
            if (this.flgActiveGearMenu)
            {
                GearMenu.Buttons.SetFrameColor(this.hGearIcon, active ? this.hActiveFrameColor : this.hNonActiveFrameColor);
            }
        }
        #endregion
    }

    #region PNG

    // 画像とプロパティを扱うPNGファイルフォーマットの定義を行うクラス
    public class PNGConverter
    {
        /// <summary>
        /// The eight-byte file signature that Encode writes first and Decode compares.
        /// </summary>
        protected static byte[] pnPNGHeader   = new byte[]{ 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>
        /// Writes the signature and then each chunk in the given order, adding or reordering
        /// nothing. ToArray still works after the writer has closed the MemoryStream.
        /// </summary>
        public static byte[] Encode(PNGChunk[] chunks)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms);
            bw.Write(PNGConverter.pnPNGHeader);

            foreach (var chunk in chunks)
            {
                bw.Write(chunk.GetBytes());
            }
            bw.Close();

            var pnSource = ms.ToArray();
            ms.Close();
            return pnSource;
        }

        public static PNGChunk[] Decode(byte[] buffer)
        {
            // The empty array is returned for a signature mismatch or a broken chunk.
            var retArray = new PNGChunk[0]; // エラー時はデータなしで返す
            var list    = new List<PNGChunk>();

            var st = new System.IO.MemoryStream(buffer);
            var br = new System.IO.BinaryReader(st);

            // PNGのファイルヘッダーが8バイトあるので、これを読み取る
            byte[] pnReadBuffer;
            try
            {
                pnReadBuffer = br.ReadBytes(PNGConverter.pnPNGHeader.Length);
                // Compares the eight signature bytes as two 4-byte integers (8 / 4 = 2 passes).
                for (int i = 0; i < PNGConverter.pnPNGHeader.Length / 4; i++)
                {
                    var rData = System.BitConverter.ToInt32(pnReadBuffer, i * 4);
                    var cData = System.BitConverter.ToInt32(PNGConverter.pnPNGHeader, i * 4);
                    if (rData != cData)
                    {
                        return retArray;
                    }
                }
            }
            catch(Exception e)
            {
                // Reached when the buffer is shorter than eight bytes: ReadBytes returns fewer
                // bytes and ToInt32 throws. This path returns null, not an empty array.
                UnityEngine.Debug.Log(string.Format("[StudioEx Face Manager]: PNGファイル以外を読み込もうとしました。\n{0}", e.ToString()));
                br.Close();
                st.Close();
                return null;
            }

            // PNGチャンクの読み込み 
            PNGChunk chunkTemp;
            bool     isErrorChunk;
            try
            {
                // The chunk is added before its tag is checked, so the IEND chunk is included and
                // ends the loop.
                bool isLoop  = true;
                while (isLoop)
                {
                    chunkTemp    = new PNGChunk();
                    isErrorChunk = chunkTemp.Read(br);
                    // Read returns true on failure, so a single bad chunk discards every chunk
                    // read before it.
                    if (isErrorChunk)
                    {   // データが壊れているので空の配列を返す
                        return retArray;
                    }
                    list.Add(chunkTemp);
                    isLoop = !chunkTemp.HeaderCheck(PNGChunk.PNGChunkHeader_GenFinish);
                }
            }
            catch(Exception e)
            {
                // Any other exception is logged, and the chunks read so far are returned.
                UnityEngine.Debug.Log(string.Format("[StudioEx Face Manager]: Face設定ファイルの読み込みに失敗しました。\n{0}", e.ToString()));
            }
            finally
            {
                // The finally block also runs for the early return inside the try.
                br.Close();
                st.Close();
            }

            return list.ToArray();
        }
    }


    // PNGチャンク単位でデータを扱うクラス
    public class PNGChunk
    {
        /// <summary>
        /// PNG tags are four ASCII bytes. By the PNG rules, a lowercase first letter, as in the two
        /// custom tags below, marks an ancillary chunk that decoders may skip.
        /// </summary>
        public static readonly string PNGChunkHeader_GenStart       = "IHDR";    // イメージ開始
        public static readonly string PNGChunkHeader_GenFinish      = "IEND";    // イメージ終了
        public static readonly string PNGChunkHeader_GenImageData   = "IDAT";
        public static readonly string PNGChunkHeader_SmallThumbnail = "fpST";    // スモールサムネイル
        public static readonly string PNGChunkHeader_FaceParameters = "fpFP";    // Face Manager 設定パラメータ

        protected const int nHeaderLength = 4;
        protected System.Text.Encoding hEnc;

        /// <summary>
        /// Held in host byte order and swapped to and from big-endian when reading or writing.
        /// </summary>
        protected uint   nLength;
        protected byte[] pnHeader;
        protected byte[] pnData;
        /// <summary>
        /// Held in the byte order BitConverter produces and reversed at read and write time.
        /// </summary>
        protected byte[] pnCRC;

        public int    ChunkSize    { get { return this.GetSize(); } private set {} }

        /// <summary>
        /// Converts through hEnc, so Init must have run first; both constructors call it.
        /// </summary>
        public string Header       { get { return this.hEnc.GetString(this.pnHeader); } set { this.pnHeader = this.hEnc.GetBytes(value); } }
        public byte[] Data         { get { return this.pnData; } set { this.pnData = value; } }
        /// <summary>
        /// Inflates on every access; only meaningful for chunks built with compress set.
        /// </summary>
        public byte[] DecodeData   { get { return CompressedBinary.Decode(this.pnData); } private set {} }

        public PNGChunk()
        {
            this.Init();
        }

        /// <summary>
        /// With compress set, the payload is deflated first, and the length and CRC are computed
        /// over the stored, compressed bytes.
        /// </summary>
        public PNGChunk(string tag, byte[] data, bool compress)
        {
            this.Init();
            byte[] originData;
            if (compress)
            {
                originData = CompressedBinary.Encode(data);
            }
            else
            {
                originData = data;
            }

            this.nLength = (uint)originData.Length;
            // Set after Init because the Header setter needs hEnc.
            this.Header  = tag;
            this.Data    = originData;
            // Computed last because the CRC covers the header and data just assigned.
            this.SetCRC32();
        }

        protected void Init()
        {
            this.hEnc = new System.Text.UTF8Encoding(false); // BOMなしUTF-8を使います。
        }

        protected int GetSize()
        {
            // For a 4-byte tag with 100 data bytes: 4 + 4 + 100 + 4 = 112.
            int chunkSize =
                sizeof(int) + // データ長
                this.pnHeader.Length + // チャンク名
                this.pnData.Length + // データ
                this.pnCRC.Length; // CRC
            return chunkSize;
        }

        public byte[] GetBytes()
        {
            int chunkSize = this.GetSize();

            byte[] returnArray = new byte[chunkSize];
            int baseLength = 0;

            // A length of 13 (0x0000000D) is swapped to 0x0D000000, which BitConverter on a
            // little-endian host writes as 00 00 00 0D, the big-endian order PNG expects.
            byte[] buf    = BitConverter.GetBytes(this.ChangeEndian(this.nLength));
            Buffer.BlockCopy(buf, 0, returnArray, 0, buf.Length); // データ長
            baseLength += buf.Length;
            Buffer.BlockCopy(this.pnHeader, 0, returnArray, baseLength, this.pnHeader.Length); // チャンク名
            baseLength += this.pnHeader.Length;
            Buffer.BlockCopy(this.pnData, 0, returnArray, baseLength, this.pnData.Length); // データ
            baseLength += this.pnData.Length;
            // Reverses the stored CRC bytes into big-endian order for the file.
            Buffer.BlockCopy(this.ChangeEndian(this.pnCRC), 0, returnArray, baseLength, this.pnCRC.Length); // CRC
            baseLength += this.pnCRC.Length;
            return returnArray;
        }

        // データ読み取り
        public bool Read(System.IO.BinaryReader hReader)
        {
            bool flgError = false;
            try
            {
                // The bytes 00 00 00 0D read as little-endian give 0x0D000000, and the swap
                // restores 13.
                this.nLength = this.ChangeEndian(hReader.ReadUInt32());
                this.pnHeader= hReader.ReadBytes(nHeaderLength);
                // At end of stream ReadBytes returns fewer bytes instead of throwing; the short
                // CRC read then makes ChangeEndian throw, which the catch turns into an error.
                this.pnData  = hReader.ReadBytes((int)this.nLength);
                this.pnCRC   = this.ChangeEndian( hReader.ReadBytes(CRC32.Length) );
            }
            catch(Exception e)
            {
                UnityEngine.Debug.Log(string.Format("[StudioEx Face Manager]: PNGファイルの読み込みに失敗しました。\n{0}", e.ToString()));
                flgError = true;
            }
            // true means failure, the reverse of a success flag.
            return flgError;
        }

        // BigEndian / LittleEndian 変換
        public uint ChangeEndian(uint value)
        {
            // Reverses the four bytes: 0x12345678 becomes 0x78563412.
            return ((value&0x000000FF)<<24) | ((value&0x0000FF00)<<8 ) |
                   ((value&0x00FF0000)>>8 ) | ((value&0xFF000000)>>24);
        }
        public byte[] ChangeEndian(byte[] value)
        {
            // Uses only the first four bytes; a shorter array throws IndexOutOfRangeException.
            byte[] temp = new byte[4];
            temp[0] = value[3];
            temp[1] = value[2];
            temp[2] = value[1];
            temp[3] = value[0];
            return temp;
        }

        // チャンク用のCRCをセットする
        protected void SetCRC32()
        {
            // The CRC covers the tag and the data but not the length field, as the PNG chunk
            // layout requires.
            byte[] crcTarget =  new byte[this.pnHeader.Length + this.pnData.Length];
            Buffer.BlockCopy(this.pnHeader, 0, crcTarget, 0, this.pnHeader.Length);
            Buffer.BlockCopy(this.pnData, 0, crcTarget, this.pnHeader.Length, this.pnData.Length);
            this.pnCRC = CRC32.GetCRC32(crcTarget);
        }

        public bool HeaderCheck(string tag)
        {
            var headerBytes = this.hEnc.GetBytes(tag);
            // A tag whose UTF-8 form is not exactly as long as the stored header never matches.
            if (headerBytes.Length != this.pnHeader.Length)
            {
                return false;
            }
            // Equal 4-byte tags give equal integers, so comparing the two integers compares the
            // four bytes.
            var h1 = BitConverter.ToInt32(this.pnHeader, 0);
            var h2 = BitConverter.ToInt32(headerBytes, 0);
            
            return (h1 == h2);
        }
    }



    #endregion

    #region PNGTools

    /// <summary>
    /// Raw deflate data (DeflateStream adds no zlib header) carried as base64 text.
    /// </summary>
    public class CompressedBase64
    {
        // Encode
        public static string Encode(byte[] pnSource)
        {
            System.IO.MemoryStream msOut = new System.IO.MemoryStream();
            System.IO.Compression.DeflateStream       gZipOut = new System.IO.Compression.DeflateStream(msOut, System.IO.Compression.CompressionMode.Compress);
            gZipOut.Write(pnSource, 0, pnSource.Length);
            // Closing the deflate stream flushes the last compressed block, and it also closes
            // msOut. MemoryStream.ToArray still works after close, so the order here is required.
            gZipOut.Close();

            string p = Convert.ToBase64String ( msOut.ToArray() );
            msOut.Close();
            return p;
        }

        //  Decode
        public static byte[] Decode(string pszSource)
        {
            // Invalid base64 throws FormatException, which the caller receives.
            var        inByte  = Convert.FromBase64String(pszSource);
            var        msIn    = new System.IO.MemoryStream(inByte);
            var        gZipIn  = new System.IO.Compression.DeflateStream(msIn, System.IO.Compression.CompressionMode.Decompress);
            bool       isLoop  = true;
            // Reads in blocks of up to 100 KiB until Read returns 0, keeping each block at its
            // actual length, since a read may return fewer bytes than requested.
            byte[]     bufpool = new byte[1024*100];
            Int32      nAlldataSize = 0;
            List<byte[]> list = new List<byte[]>();
            while(isLoop)
            {
                Int32 nReadSize =  gZipIn.Read(bufpool, 0, bufpool.Length);
                if (nReadSize != 0)
                {
                    byte[] readbuf = new byte[nReadSize];
                    Buffer.BlockCopy(bufpool, 0, readbuf, 0, readbuf.Length);
                    list.Add(readbuf);
                    nAlldataSize += nReadSize;
                }
                else
                {
                    isLoop = false;
                }
            }
            gZipIn.Close();
            msIn.Close();

            // The blocks are joined in read order. For example, reads of 102400, 102400 and 51200
            // bytes give a 256000-byte result.
            byte[] allData = new byte[nAlldataSize];
            Int32 nAlldataSizeW = 0;
            foreach (var data in list)
            {
                Buffer.BlockCopy(data, 0, allData, nAlldataSizeW, data.Length);
                nAlldataSizeW += data.Length;
            }
            return allData;
        }
    }

    /// <summary>
    /// The same deflate scheme as CompressedBase64 without the base64 step; PNGChunk uses it for
    /// chunk payloads.
    /// </summary>
    public class CompressedBinary
    {
        // Encode
        public static byte[] Encode(byte[] pnSource)
        {
            System.IO.MemoryStream msOut = new System.IO.MemoryStream();
            System.IO.Compression.DeflateStream       gZipOut = new System.IO.Compression.DeflateStream(msOut, System.IO.Compression.CompressionMode.Compress);
            gZipOut.Write(pnSource, 0, pnSource.Length);
            // Must close before ToArray so the final compressed block is in msOut.
            gZipOut.Close();

            byte[] p = msOut.ToArray();

            msOut.Close();
            return p;
        }

        //  Decode
        public static byte[] Decode(byte[] pnSource)
        {
            // Data that is not valid deflate throws from Read, and the exception reaches the
            // DecodeData caller.
            var        msIn    = new System.IO.MemoryStream(pnSource);
            var        gZipIn  = new System.IO.Compression.DeflateStream(msIn, System.IO.Compression.CompressionMode.Decompress);
            bool       isLoop  = true;
            byte[]     bufpool = new byte[1024*100];
            Int32      nAlldataSize = 0;
            List<byte[]> list = new List<byte[]>();
            while(isLoop)
            {
                Int32 nReadSize =  gZipIn.Read(bufpool, 0, bufpool.Length);
                if (nReadSize != 0)
                {
                    byte[] readbuf = new byte[nReadSize];
                    Buffer.BlockCopy(bufpool, 0, readbuf, 0, readbuf.Length);
                    list.Add(readbuf);
                    nAlldataSize += nReadSize;
                }
                else
                {
                    isLoop = false;
                }
            }
            gZipIn.Close();
            msIn.Close();

            byte[] allData = new byte[nAlldataSize];
            Int32 nAlldataSizeW = 0;
            foreach (var data in list)
            {
                Buffer.BlockCopy(data, 0, allData, nAlldataSizeW, data.Length);
                nAlldataSizeW += data.Length;
            }
            return allData;
        }
    }




    // CRC計算
    public static class CRC32
    {
        /// <summary>
        /// Size of a CRC field in bytes; PNGChunk.Read reads this many bytes.
        /// </summary>
        public const int Length = 4;
        private const int nTableLength = 256;
        private static uint[] pnCRCTable;

        /// <summary>
        /// Builds the 256-entry lookup table once, before first use, for the byte-at-a-time CRC-32
        /// used by PNG chunks.
        /// </summary>
        static CRC32()
        {
            pnCRCTable = new uint[nTableLength];
            for(uint i = 0;i < nTableLength;i++)
            {
                uint k;
                uint c = i;
                for(k = 0;k < 8;k++)
                {
                    // Eight rounds per entry, one per bit: shift right, and apply the XOR with the
                    // constant when the bit shifted out was 1.
                    c = (c & 1) == 0 ? c >> 1 : 0xedb88320 ^ (c >> 1);
                }
                pnCRCTable[i] = c;
            }
        }

        public static byte[] GetCRC32(byte[] buf)
        {
            uint i;
            // Starts from all ones, as CRC-32 requires.
            uint c = 0xffffffff;
            for(i = 0;i < buf.Length;i++)
            {
                // Subtraction binds tighter than &, so the mask is nTableLength - 1 = 255, which
                // picks the table entry from the low byte of c XOR the input byte.
                c = pnCRCTable[(c ^ buf[i]) & nTableLength - 1] ^ (c >> 8);
            }
            // The final inversion means an empty buffer, which leaves c at 0xffffffff, yields 0.
            uint r = c ^ 0xffffffff;

            // BitConverter gives host byte order; PNGChunk reverses it when writing.
            var returnBytes = System.BitConverter.GetBytes(r);
            return returnBytes;
        }
    }


    #endregion

}
