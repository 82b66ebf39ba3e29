/*
 * Drives an extra IMGUI panel that edits a maid's facial blend shapes, face-effect checkboxes, eye
 * highlights and head/eye lock settings, and saves or restores them per maid.
 * UpdateMaidMasterParameters resolves, once per selected maid GUID, where each known key lives.
 * Standard keys map to the face window's own sliders, reached by reflection. Extended and leftover
 * mod keys map to blend-shape indices whose values are edited directly in the active blend set.
 * DrawSliders and its helpers draw the panel each GUI pass and push changed checkbox states
 * through the face window's click handlers, while clear, copy and paste work one section at a time
 * through a FaceParameters clipboard; whole-face snapshots feed config files and scene XML, and
 * the load paths apply them back to maids matched by GUID or by order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using UnityEngine;
using System.Reflection;
using System;

namespace COM3D2.StudioExFaceManager.Plugin
{
	/// <summary>
	/// Holds per-instance panel state and resolved indices plus static key tables; only
	/// hDicMasterLoadMaidList among the mutable fields is static and so shared by every instance.
	/// </summary>
	public class FaceManager
	{
		/// <summary>
		/// Display labels for the standard eye rows, paired by position with FaceParamEyes;
		/// StandardFaceSliders draws a label only when its key was found in the face window.
		/// </summary>
		protected static readonly string[] FaceNameEyes =
		{
			"★両目を閉じる",
			"★両目を少し見開く",
			"★両目をにっこり閉じる",
			"★両目を少し閉じる",
			"★片目（左目）を閉じる",
			"★片目（左目）ウインク"
		};

		/// <summary>
		/// Labels for the standard brow rows, paired by position with FaceParamBrows.
		/// </summary>
		protected static readonly string[] FaceNameBrows =
		{
			"★ハの字眉",
			"★眉上げ",
			"★Ｖ字眉",
			"★左下がり眉",
			"★Ｗ字眉"
		};

		/// <summary>
		/// Labels for the standard mouth rows, paired by position with FaceParamMouths; both arrays
		/// have eight entries.
		/// </summary>
		protected static readonly string[] FaceNameMouths =
		{
			"★口を開ける",
			"★口を細める",
			"★口角を下げる",
			"★口角を下げる",
			"★いの字口",
			"★大きく口を開ける",
			"★口角を上げる",
			"★左口角上げ"
		};

		/// <summary>
		/// Labels for the extended eye keys, paired with ExFaceParamEyes; also used in the log line
		/// written when a key is absent from the maid's morph.
		/// </summary>
		protected static readonly string[] ExFaceNameEyes =
		{
			"☆瞳を小さく",
			"☆片目（右目）を閉じる",
			"☆片目（右目）ウインク",
			"☆ハイライト縮小"
		};

		/// <summary>
		/// Empty, so the brow section draws no extended rows and every loop over the extended brow
		/// arrays runs zero times.
		/// </summary>
		protected static readonly string[] ExFaceNameBrows = { };

		/// <summary>
		/// Labels for the extended mouth keys, paired by position with ExFaceParamMouths.
		/// </summary>
		protected static readonly string[] ExFaceNameMouths =
		{
			"☆舌先上げ",
			"☆舌出し",
			"☆舌盛り上げ",
			"☆歯を上げる"
		};

		/// <summary>
		/// Eight labels, the same count as ExFaceParamAll.
		/// </summary>
		protected static readonly string[] ExFaceNameAll =
		{
			"☆瞳を小さく",
			"☆片目（右目）を閉じる",
			"☆片目（右目）ウインク",
			"☆ハイライト縮小",
			"☆舌先上げ",
			"☆舌出し",
			"☆舌奥上げ",
			"☆歯を上げる"
		};

		/// <summary>
		/// Blend-shape key names of the standard eye sliders; UpdateMaidMasterParameters looks each
		/// up by slider name in the face window and stores its position in pnFaceIndexEyes.
		/// </summary>
		public static readonly string[] FaceParamEyes =
		{
			"eyeclose",
			"eyebig",
			"eyeclose2",
			"eyeclose3",
			"eyeclose5",
			"eyeclose6"
		};

		/// <summary>
		/// Standard brow keys, resolved the same way into pnFaceIndexBrows.
		/// </summary>
		public static readonly string[] FaceParamBrows =
		{
			"mayuha",
			"mayuup",
			"mayuv",
			"mayuvhalf",
			"mayuw"
		};

		/// <summary>
		/// Standard mouth keys, resolved the same way into pnFaceIndexMouths.
		/// </summary>
		public static readonly string[] FaceParamMouths =
		{
			"moutha",
			"mouthc",
			"mouthdw",
			"mouthhe",
			"mouthi",
			"mouths",
			"mouthup",
			"mouthuphalf",
		};

        /// <summary>
        /// Eye keys that have no slider in the face window; their indices come from the maid's
        /// morph hash and their values are edited directly in the active blend-set array.
        /// </summary>
        public static readonly string[] ExFaceParamEyes =
		{
			"hitomis",
			"eyeclose7",
			"eyeclose8",
			"hitomih",
		};

        /// <summary>
        /// Empty brow key list; must stay the same length as ExFaceNameBrows because the two are
        /// indexed together.
        /// </summary>
        public static readonly string[] ExFaceParamBrows = {} ;

		/// <summary>
		/// Extended mouth keys, edited directly in the blend set like the extended eye keys.
		/// </summary>
		public static readonly string[] ExFaceParamMouths =
		{
			"tangup",
			"tangout",
			"tangopen",
			"toothoff",
		};

		/// <summary>
		/// The extended eye keys followed by the extended mouth keys; resolved into
		/// pnExFaceIndexAll without logging missing keys.
		/// </summary>
		public static readonly string[] ExFaceParamAll =
		{
			"hitomis",
			"eyeclose7",
			"eyeclose8",
			"hitomih",
			"tangup",
			"tangout",
			"tangopen",
			"toothoff",
		};

		/// <summary>
		/// Morph keys excluded, along with every key in the tables above, when
		/// UpdateMaidMasterParameters builds the Mod list from whatever else the maid's morph hash
		/// holds.
		/// </summary>
		public static readonly string[] OutsideParams =
		{
			"hoho2",
			"shock",
			"hohos",
			"hoho",
			"hohol",
			"tear1",
			"tear2",
			"tear3",
			"namida",
			"yodare",
			"nosefook",
			"shape",
			"uru-uru",
		};

		/// <summary>
		/// Labels for the primary effect toggles, parallel by index to AdditionalFaceEffectKeys;
		/// AdditionalEffect draws them four to a row.
		/// </summary>
		protected static readonly string[] AdditionalFaceEffectNames =
		{
			"頬染め1",
			"頬染め2",
			"頬染め3",
			"赤面",
			"涙1",
			"涙2",
			"涙3",
			"涙(玉)",
			"よだれ",
			"ショック",
		};

		/// <summary>
		/// Keys into the face window's add-option checkbox dictionary, differing from the labels
		/// only at index 8. Order matters: the paste and load paths treat indices 0-2 and 4-6 as
		/// triplets where one chosen box is passed to the handler, 3 as a single box, and 7 onward
		/// one by one.
		/// </summary>
		protected static readonly string[] AdditionalFaceEffectKeys =
		{
			"頬染め1",
			"頬染め2",
			"頬染め3",
			"赤面",
			"涙1",
			"涙2",
			"涙3",
			"涙(玉)",
			"涎",
			"ショック",
		};
		
		/// <summary>
		/// Per-maid record of eye highlight removal: flgRemove is true while the highlight props
		/// are replaced by the hide menu, and the two backup slots hold the menu file names to put
		/// back. hRefMaid lets UpdateRollbackEyeHighlightState reach the maid from the GUID entry
		/// alone.
		/// </summary>
		protected class HighlightState
		{
			public bool flgRemove;
			public Maid hRefMaid;

			/// <summary>
			/// Slot 0 of ppszHighlightBackup, the left-eye highlight menu.
			/// </summary>
			public string LeftMenu
			{
				get
				{
					return ppszHighlightBackup[0];
				}
				set
				{
					ppszHighlightBackup[0] = value;
				}
			}

			/// <summary>
			/// Slot 1 of ppszHighlightBackup, the right-eye highlight menu.
			/// </summary>
			public string RightMenu
			{
				get
				{
					return ppszHighlightBackup[1];
				}
				set
				{
					ppszHighlightBackup[1] = value;
				}
			}
		
			/// <summary>
			/// Hash passed with LeftMenu to SetProp, computed the same way as the hide menu's hash:
			/// lowercase the name, then GetHashCode. Callers read it only after checking the slot
			/// is non-empty, since a null slot would throw.
			/// </summary>
			public int LeftHash
			{
				get
				{
					return ppszHighlightBackup[0].ToLower().GetHashCode();
				}
				private set {}
			}

			/// <summary>
			/// Same hash rule for the right slot.
			/// </summary>
			public int RightHash
			{
				get
				{
					return ppszHighlightBackup[1].ToLower().GetHashCode();
				}
				private set {}
			}

			/// <summary>
			/// Index 0 is the left eye, index 1 the right; empty means nothing to restore on that
			/// side.
			/// </summary>
			public string[] ppszHighlightBackup = new string[2];

			/// <summary>
			/// Default record: not removed and both slots empty, so restoring from it changes no
			/// prop.
			/// </summary>
			public HighlightState()
			{
				this.flgRemove = false;
				ppszHighlightBackup[0] = string.Empty;
				ppszHighlightBackup[1] = string.Empty;
			}

			/// <summary>
			/// Built from values read out of a saved face snapshot during LoadLate; menu names are
			/// stored exactly as given, null included.
			/// </summary>
			public HighlightState(bool remove, string leftMenu, string rightMenu)
			{
				this.flgRemove = remove;
				ppszHighlightBackup[0] = leftMenu;
				ppszHighlightBackup[1] = rightMenu;
			}
		}

		/// <summary>
		/// Scene maid entry for AttachReadXML: flgReady stays true until the maid is matched to
		/// saved data, so only unmatched maids take queued entries.
		/// </summary>
		public class MaidToken
		{
			public bool flgReady;
			public int nIndex;
			public Maid hMaid;

			public MaidToken(int index, Maid maid)
			{
				flgReady = true;
				nIndex = index;
				hMaid = maid;
			}
		}

		/// <summary>
		/// One saved maid entry for AttachReadXMLEx; flgReady turns false once its face data has
		/// been applied, so each entry is used at most once.
		/// </summary>
		public class MaidTokenEx
		{
			public bool flgReady;

			public int nIndex;
			public string pszMaidName;
			public string pszMaidGUID;
			public string pszFaceConfig;
			
			/// <summary>
			/// Reads the Index, Name, GUID and Face child elements; a missing Index makes the int
			/// cast throw, while a missing string element becomes null.
			/// </summary>
			public MaidTokenEx(XElement hElement)
			{
				flgReady = true;
				nIndex = (int)hElement.Element("Index");
				pszMaidName = (string)hElement.Element("Name");
				pszMaidGUID = (string)hElement.Element("GUID");
				pszFaceConfig = (string)hElement.Element("Face");
			}

			/// <summary>
			/// Decodes pszFaceConfig into a new FaceParameters on every call, so the two load
			/// phases each work on their own copy.
			/// </summary>
			public FaceParameters GetFaceParameters()
			{
				FaceParameters hResult = new FaceParameters();
				hResult.SetCompressedBase64(this.pszFaceConfig);

				return hResult;
			}
		}
		
		/// <summary>
		/// Static, so shared by every FaceManager; replaced wholesale by each AttachReadXMLEx call
		/// and keyed by the saved GUID.
		/// </summary>
		protected static Dictionary<string, MaidTokenEx> hDicMasterLoadMaidList = null;

		/// <summary>
		/// Values 0-5 index ppszFaceCategoryName for header labels; Mod (6) has no entry there, and
		/// the Mod branch of DrawSliders shows a parameter count instead.
		/// </summary>
		public enum EFaceSettingMode
		{
			none = 0x00,
			Eye = 0x01,
			Brow = 0x02,
			Mouth = 0x03,
			Additional = 0x04,
			File = 0x05,
			Mod = 0x06,
		}

		/// <summary>
		/// Section title and toggle label for the head-lock controls in AdditionalEffect.
		/// </summary>
		protected static readonly string HeadLockSectionName = "拡張操作";
		protected static readonly string HeadLockActiveName = "頭部ロック";
		/// <summary>
		/// Three toggle labels, one per slot of the head-lock gizmo state arrays.
		/// </summary>
		public static readonly string[] HeadLockGizmoNames =
		{
			"頭",
			"右眼",
			"左眼",
		};

		/// <summary>
		/// Five labels whose positions are eye-effect mode numbers: AdditionalEffect casts
		/// GetEyeEffectState to int to pick the checked box and passes a newly chosen position to
		/// SetEyeEffectState.
		/// </summary>
		public static readonly string[] HeadLockEyeEffectNames =
		{
			"無効",
			"固定",
			"同期",
			"反転",
			"独立",
		};

		/// <summary>
		/// SyncEyeScaleName labels the sync toggle; while synced the single slider uses
		/// EyeScaleSingleName, otherwise EyeScaleNames[0] and [1] label the two sliders.
		/// </summary>
		protected static readonly string SyncEyeScaleName = "瞳スケール左右同期";
		protected static readonly string EyeScaleSingleName = "瞳スケール";
		protected static readonly string[] EyeScaleNames =
		{
			"右瞳スケール",
			"左瞳スケール",
		};

		/// <summary>
		/// Load panel visibility and side; flgShowLoadPanel is forced off by SetActiveFaceGroup
		/// whenever the group is not File.
		/// </summary>
		protected bool flgShowLoadPanel;
		protected ELoadPanelPosition flgLoadPanelPosition;
		protected EFaceSettingMode flgActiveFaceGroup;
		/// <summary>
		/// GUID of the maid whose indices are currently resolved; an empty value forces
		/// UpdateMaidMasterParameters to resolve again.
		/// </summary>
		protected string pszOldMaidGUID;
		/// <summary>
		/// Flattened copy of every slider in the face morph window, in set order; the pnFaceIndex
		/// arrays hold positions into it.
		/// </summary>
		protected WindowPartsInputSliderSet.SliderAndInputSet[] phStandardFaceParamSliders;
		/// <summary>
		/// Mod list: sorted key names, their count and their blend-shape indices, parallel by
		/// position.
		/// </summary>
		protected int nModExtraParameterCount;
		protected string[] ppszModExtraParameters;
		protected int[] pnModExtraIndexs;
		/// <summary>
		/// Primary boxes are the face window's add-option checkboxes in AdditionalFaceEffectKeys
		/// order; the New and Old arrays hold this pass's and the pass-start states so only changed
		/// boxes reach the window's handler.
		/// </summary>
		protected WFCheckBox[] phPrimaryAdditionalFaceEffectChecks;
		protected bool[] pflgPrimaryNewAdditionalFaceEffectState;
		protected bool[] pflgPrimaryOldAdditionalFaceEffectState;
		/// <summary>
		/// Three secondary boxes in the order set up in UpdateMaidMasterParameters, using the same
		/// New and Old comparison.
		/// </summary>
		protected WFCheckBox[] phSecondaryAdditionalFaceEffectChecks;
		protected bool[] pflgSecondaryNewAdditionalFaceEffectState;
		protected bool[] pflgSecondaryOldAdditionalFaceEffectState;
		/// <summary>
		/// GUID remembered by TemporaryRollbackEyeHighlight for UpdateRollbackEyeHighlightState;
		/// empty means nothing is pending.
		/// </summary>
		protected string pszEditingMaidGUID;
		/// <summary>
		/// While true, Init keeps the existing highlight dictionary instead of replacing it.
		/// </summary>
		protected bool flgOnEnableEditMode;
		/// <summary>
		/// Highlight records keyed by maid GUID, shared by the drawing, copy, save and load paths.
		/// </summary>
		protected Dictionary<string, HighlightState> hDicHighlightState;
		/// <summary>
		/// Attached through InitAttachHeadLockManager; UpdateMaidMasterParameters,
		/// AdditionalEffect, the clear, copy and paste paths and the load paths call it directly,
		/// so it must be set before they run.
		/// </summary>
		protected HeadLockManager hHeadLockManagerRef;
		/// <summary>
		/// Head-lock New and Old pairs follow the same pattern: New holds this pass's toggle
		/// results, Old the previous ones, and only differences are sent to the manager.
		/// </summary>
		protected bool flgNewHeadLockActiveState;
		protected bool flgOldHeadLockActiveState;
		protected bool[] pflgNewHeadLockGizmoState;
		protected bool[] pflgOldHeadLockGizmoState;
		protected bool[] pflgNewHeadLockEyeEffectState;
		protected bool[] pflgOldHeadLockEyeEffectState;
		protected bool flgNewSyncEyeScale;
		protected bool flgOldSyncEyeScale;
		/// <summary>
		/// Holds copied sections; each section has its own flag, so pasting one section never
		/// depends on another having been copied.
		/// </summary>
		protected FaceParameters hClipboard;
		/// <summary>
		/// Save dialog fields: the category follows the maid data's name until edited, the file
		/// name starts empty, and TextField caps both at 20 characters.
		/// </summary>
		protected string pszConfigCategoryName;
		protected string pszConfigCategoryDefault;
		protected string pszConfigFileName;
		/// <summary>
		/// Created anew by each Init and started by Startup; supplies the load panel's file list
		/// and writes saved files.
		/// </summary>
		protected FaceFileManager hFaceFileManager;
		public FaceWindow hFaceWindow;
		/// <summary>
		/// Face morph window taken from the face window; its non-public propValInput field is read
		/// by reflection and hFieldPropValInput caches that FieldInfo.
		/// </summary>
		public WindowPartsFaceMorph hWindowPartsFaceMorph;
		public FieldInfo hFieldPropValInput;
		/// <summary>
		/// Label styles built by InitGUI; drawing before InitGUI would pass null styles.
		/// </summary>
		protected GUIStyle hStyleLabelTitle;
		protected GUIStyle hStyleLabelValue;
		protected GUIStyle hStyleLabelNotFound;
		protected GUIStyle hStyleLabelLoadFileName;

		public bool ShowLoadPanel
		{
			get { return flgShowLoadPanel; }
			set { flgShowLoadPanel = value; }
		}

		public ELoadPanelPosition LoadPanelPosition
		{
			get { return flgLoadPanelPosition; }
			set { flgLoadPanelPosition = value; }
		}

		/// <summary>
		/// Setting goes through SetActiveFaceGroup, so leaving File also hides the load panel.
		/// </summary>
		public EFaceSettingMode ActiveFaceGroup
		{
			get { return flgActiveFaceGroup; }
			set { SetActiveFaceGroup(value); }
		}

		public bool OnEnableEditMode
		{
			get {
				return flgOnEnableEditMode;
			}
			set {
				flgOnEnableEditMode = value;
			}
		}
		
		// マクロ類
		protected int nDetailPanelCommonHeight = (64 / 2);		// 項目名など
		protected int nSliderUnitHeight = (90 / 2);				// Sliders　表示1個あたり
		protected int nAdditionalHeight = (436 / 2);			// 追加設定項目
		protected int nActiveFaceSliderHeight = (180 / 2);      // 顔向き追加項目
		protected int nExtraHeadControlBasicHeight = (96 / 2);  // 頭・目ロック
		protected int nActiveHeadLockHeight = (84 / 2);         // 頭・目ロック
		protected int nActiveIndependentEyeScaleHeight = (90 / 2);	// 目ロック
		protected int nFileHeight = (340 / 2);					// 操作ファイル

		// 大分類名
		protected readonly string[] ppszFaceCategoryName = { "なし", "目設定", "眉設定", "口設定", "追加効果", "設定ファイル" };

		/// <summary>
		/// Standard arrays hold positions in phStandardFaceParamSliders, extended arrays hold
		/// blend-shape indices from the morph hash, and -1 marks a key not found; sizes are fixed
		/// by the key tables.
		/// </summary>
		protected int[] pnFaceIndexEyes = new int[FaceParamEyes.Length];			// 基準CONSTからINDEXを特定、リンク
		protected int[] pnFaceIndexBrows = new int[FaceParamBrows.Length];			// 基準CONSTからINDEXを特定、リンク
		protected int[] pnFaceIndexMouths = new int[FaceParamMouths.Length];		// 基準CONSTからINDEXを特定、リンク
		protected int[] pnExFaceIndexEyes = new int[ExFaceParamEyes.Length];		// 拡張CONSTからINDEXを特定、リンク
		protected int[] pnExFaceIndexBrows = new int[ExFaceParamBrows.Length];		// 拡張CONSTからINDEXを特定、リンク
		protected int[] pnExFaceIndexMouths = new int[ExFaceParamMouths.Length];	// 拡張CONSTからINDEXを特定、リンク
		protected int[] pnExFaceIndexAll = new int[ExFaceParamAll.Length];			// 拡張CONSTからINDEXを特定、リンク

		protected Vector2 hModSliderPanelScroll = new Vector2();                // modスライダー用
		protected readonly string pszNonHighlightMenu = "_i_skinhi002.menu";    // 左右目ハイライト非表示ファイル

		/// <summary>
		/// Scroll position of the load panel, kept in a field so it survives between GUI passes.
		/// </summary>
		protected Vector2 hLoadPanelScroll = new Vector2();

		/// <summary>
		/// Only resets plain state; Unity objects and GUI styles wait for Startup.
		/// </summary>
		public FaceManager()
		{
			Init();
		}

		/// <summary>
		/// Resets the clipboard, save file name, load panel and update cache and creates a new
		/// FaceFileManager. The highlight dictionary is kept when flgOnEnableEditMode is set, and
		/// the flag is then cleared either way, so only the next Init after it is set keeps the
		/// records.
		/// </summary>
		public void Init()
		{
			pszOldMaidGUID = string.Empty;
			pszConfigFileName = string.Empty;
			hClipboard = new FaceParameters();
			flgShowLoadPanel = false;
			flgLoadPanelPosition = FaceManager.ELoadPanelPosition.Left;
			hFaceFileManager = new FaceFileManager();
			if(!flgOnEnableEditMode)
				hDicHighlightState = new Dictionary<string, HighlightState>();
			flgOnEnableEditMode = false;
		}

		/// <summary>
		/// Order matters: Init creates hFaceFileManager before its Startup runs, and
		/// InitUnityObjects must find the face window before any drawing reaches it.
		/// </summary>
		public void Startup()
		{
			Init();
			InitUnityObjects();
			InitGUI();
			hFaceFileManager.Startup();
		}

		public void InitAttachHeadLockManager(HeadLockManager hlm)
		{
			hHeadLockManagerRef = hlm;
		}

		/// <summary>
		/// Clears cached window references first, so if no object named FaceWindow exists both stay
		/// null and UpdateMaidMasterParameters returns without resolving anything.
		/// </summary>
		public void InitUnityObjects()
		{
			hFaceWindow = null;
			hWindowPartsFaceMorph = null;

			GameObject hObject = GameObject.Find("FaceWindow");
			if (hObject == null) return;
			hFaceWindow = hObject.GetComponent<FaceWindow>();
		}

		/// <summary>
		/// Any group other than File hides the load panel, so it cannot stay open over another
		/// group.
		/// </summary>
		protected void SetActiveFaceGroup(EFaceSettingMode mode)
		{
			flgActiveFaceGroup = mode;

			if (mode != EFaceSettingMode.File) flgShowLoadPanel = false;
		}

		/// <summary>
		/// Clearing the cached GUID makes the next UpdateMaidMasterParameters call re-resolve every
		/// index even for the same maid.
		/// </summary>
		public void ClearMaidUpdateCheckFlg()
		{
			pszOldMaidGUID = string.Empty;
		}

		// 表情基準パラメータ設定メニュー
		public void InitGUI()
		{
			// Titles and values use 14-point text, the not-found note and file names 10-point;
			// values are right aligned so they line up at the panel edge.
			int nPointNormal = 14;                    // 標準ラベルフォント
			int nPointExtra = 10;

			hStyleLabelTitle = new GUIStyle("label");					// パラメータタイトル ラベルスタイル
			hStyleLabelTitle.fontSize = nPointNormal;
			hStyleLabelTitle.alignment = TextAnchor.MiddleLeft;

			hStyleLabelValue = new GUIStyle("label");					// パラメータ値 ラベルスタイル
			hStyleLabelValue.fontSize = nPointNormal;
			hStyleLabelValue.alignment = TextAnchor.MiddleRight;

			hStyleLabelNotFound = new GUIStyle("label");					// 対応キー無し ラベルスタイル
			hStyleLabelNotFound.fontSize = nPointExtra;
			hStyleLabelNotFound.alignment = TextAnchor.MiddleLeft;

			hStyleLabelLoadFileName = new GUIStyle("label");					// ロードファイル名 ラベルスタイル
			hStyleLabelLoadFileName.fontSize = nPointExtra;
			hStyleLabelLoadFileName.alignment = TextAnchor.MiddleLeft;
		}

		/// <summary>
		/// Sums fixed row heights for the active group; with no maid only the 32-unit header
		/// counts. Eye gives 32 + (6 + 4) × 45 = 482. Additional starts at 32 + 218 + 48 = 298 and
		/// adds 90 while face-to-camera is unchecked, 42 while head lock is active and 45 while eye
		/// scales are not synced, so at most 475.
		/// </summary>
		public int GetAdditionalPanelHeight(Maid hMaid)
		{
			int h = nDetailPanelCommonHeight;

			if (hMaid != null)
			{
				switch (flgActiveFaceGroup)
				{
					case EFaceSettingMode.Eye:
						h += (FaceParamEyes.Length + ExFaceParamEyes.Length) * nSliderUnitHeight;
						break;
					case EFaceSettingMode.Brow:
						h += (FaceParamBrows.Length + ExFaceParamBrows.Length) * nSliderUnitHeight;
						break;
					case EFaceSettingMode.Mouth:
						h += (FaceParamMouths.Length + ExFaceParamMouths.Length) * nSliderUnitHeight;
						break;
					case EFaceSettingMode.Additional:
						h += nAdditionalHeight;
						h += nExtraHeadControlBasicHeight;
						// Index 2 is the face-to-camera box; the face direction sliders are drawn
						// only while it is unchecked, hence the extra height then.
						if(phSecondaryAdditionalFaceEffectChecks != null)
							h += phSecondaryAdditionalFaceEffectChecks[2].check ? 0 : nActiveFaceSliderHeight;
						if (hHeadLockManagerRef != null)
						{
							h += (hHeadLockManagerRef.GetActiveHeadLockState(hMaid) ? nActiveHeadLockHeight : 0);
							h += (hHeadLockManagerRef.GetActiveSyncEyeScale(hMaid) ? 0 : nActiveIndependentEyeScaleHeight);
						}
						break;
					case EFaceSettingMode.File:
						h += nFileHeight;
						break;
					case EFaceSettingMode.Mod:
						// Mod reserves a flat 500 for its scroll view when any mod key exists;
						// otherwise only the header height remains.
						if(nModExtraParameterCount > 0)
							h += 500;

						break;
				}
			}

			return h;
		}

		/// <summary>
		/// Resolves every key table against the selected maid, but only when its GUID differs from
		/// the cached one. The GUID is stored at the very end, so an early return leaves the cache
		/// as it was and the next call tries again. Requires a non-null maid and an attached
		/// head-lock manager.
		/// </summary>
		public void UpdateMaidMasterParameters(Maid hMaid)
		{
			if (hMaid.status.guid != pszOldMaidGUID)
			{
				// Without a face window there is nothing to bind; the cached GUID stays unchanged.
				if (hFaceWindow == null) return;
				hWindowPartsFaceMorph = hFaceWindow.FaceMorphInput;

				int i;

				// propValInput is a non-public field of the face morph window, so it is read
				// through reflection with flags covering public, private, static and instance
				// members.
				Type t = this.hWindowPartsFaceMorph.GetType();
				BindingFlags privateFlg = BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;

				hFieldPropValInput = t.GetField("propValInput", privateFlg);

				// A null slider array ends resolution early with the cache unchanged.
				WindowPartsInputSliderSet[] hSlider = (WindowPartsInputSliderSet[])hFieldPropValInput.GetValue(hWindowPartsFaceMorph);
				if (hSlider == null) return;

				List<WindowPartsInputSliderSet.SliderAndInputSet> tempSliders = new List<WindowPartsInputSliderSet.SliderAndInputSet>();
				Dictionary<string, int> tempSliderIndex = new Dictionary<string, int>();

				int nSliderIndex = 0;
				// Flattens all slider sets into one list and records each slider's position by
				// name; Dictionary.Add throws if two sliders share a name. Sets of 3 and 2 sliders
				// give positions 0-4.
				foreach (WindowPartsInputSliderSet phSet in hSlider)
				{
					foreach (WindowPartsInputSliderSet.SliderAndInputSet input in phSet.SliderAndInput)
					{
						tempSliders.Add(input);
						tempSliderIndex.Add(input.Name, nSliderIndex++);
					}
				}

				phStandardFaceParamSliders = tempSliders.ToArray();

				// Standard keys are matched by slider name; a key the window lacks gets -1, and
				// StandardFaceSliders skips that row.
				for (i = 0; i < FaceParamEyes.Length; ++i) pnFaceIndexEyes[i] = tempSliderIndex.ContainsKey(FaceParamEyes[i]) ? tempSliderIndex[FaceParamEyes[i]] : -1;
				for (i = 0; i < FaceParamBrows.Length; ++i) pnFaceIndexBrows[i] = tempSliderIndex.ContainsKey(FaceParamBrows[i]) ? tempSliderIndex[FaceParamBrows[i]] : -1;
				for (i = 0; i < FaceParamMouths.Length; ++i) pnFaceIndexMouths[i] = tempSliderIndex.ContainsKey(FaceParamMouths[i]) ? tempSliderIndex[FaceParamMouths[i]] : -1;

				// Extended keys are matched against the morph hash, whose values are blend-shape
				// indices into each blend-set float array.
				TMorph hMorph = hMaid.body0.Face.morph;

				// A missing extended key is logged and marked -1, and later drawn as a not-found
				// row.
				for (i = 0; i < ExFaceParamEyes.Length; ++i)
				{
					if (hMorph.hash.ContainsKey(ExFaceParamEyes[i]))
					{
						pnExFaceIndexEyes[i] = (int)hMorph.hash[ExFaceParamEyes[i]];
					}
					else
					{
						Debug.Log(string.Format("[StudioEx Face Manager]: {0}（KEY:{1}）が見つかりませんでした", ExFaceNameEyes[i], ExFaceParamEyes[i]));
						pnExFaceIndexEyes[i] = -1;
					}
				}

				for (i = 0; i < ExFaceParamBrows.Length; ++i)
				{
					if (hMorph.hash.ContainsKey(ExFaceParamBrows[i]))
					{
						pnExFaceIndexBrows[i] = (int)hMorph.hash[ExFaceParamBrows[i]];
					}
					else
					{
						Debug.Log(string.Format("[StudioEx Face Manager]: {0}（KEY:{1}）が見つかりませんでした", ExFaceNameBrows[i], ExFaceParamBrows[i]));
						pnExFaceIndexBrows[i] = -1;
					}
				}

				for (i = 0; i < ExFaceParamMouths.Length; ++i)
				{
					if (hMorph.hash.ContainsKey(ExFaceParamMouths[i]))
					{
						pnExFaceIndexMouths[i] = (int)hMorph.hash[ExFaceParamMouths[i]];
					}
					else
					{
						Debug.Log(string.Format("[StudioEx Face Manager]: {0}（KEY:{1}）が見つかりませんでした", ExFaceNameMouths[i], ExFaceParamMouths[i]));
						pnExFaceIndexMouths[i] = -1;
					}
				}

				// ExFaceParamAll is resolved the same way but missing keys are not logged.
				for (i = 0; i < ExFaceParamAll.Length; ++i)
				{
					if (hMorph.hash.ContainsKey(ExFaceParamAll[i]))
					{
						pnExFaceIndexAll[i] = (int)hMorph.hash[ExFaceParamAll[i]];
					}
					else
					{
						pnExFaceIndexAll[i] = -1;
					}
				}

				{
					// add_option_dic_ is the face window's non-public map from effect key to
					// checkbox, read by reflection like propValInput.
					Type t0 = hFaceWindow.GetType();

					FieldInfo fieldCheckBoxDictionary = t0.GetField("add_option_dic_", privateFlg);
					Dictionary<string, WFCheckBox> phCheckBoxDictionary = (Dictionary<string, WFCheckBox>)fieldCheckBoxDictionary.GetValue(hFaceWindow);

					if (phCheckBoxDictionary == null) return;

					// Each effect key is looked up with the indexer, which throws if the key is
					// absent. Both state arrays start equal to the box's current check, so the
					// first pass sees no change.
					phPrimaryAdditionalFaceEffectChecks = new WFCheckBox[phCheckBoxDictionary.Count];
					pflgPrimaryNewAdditionalFaceEffectState = new bool[phPrimaryAdditionalFaceEffectChecks.Length];
					pflgPrimaryOldAdditionalFaceEffectState = new bool[phPrimaryAdditionalFaceEffectChecks.Length];

					for (i = 0; i < AdditionalFaceEffectKeys.Length; ++i)
					{
						phPrimaryAdditionalFaceEffectChecks[i] = phCheckBoxDictionary[AdditionalFaceEffectKeys[i]];
						pflgPrimaryNewAdditionalFaceEffectState[i] = phPrimaryAdditionalFaceEffectChecks[i].check;
						pflgPrimaryOldAdditionalFaceEffectState[i] = phPrimaryAdditionalFaceEffectChecks[i].check;
					}

					// 0:口を開ける 1:視線追従 2:カメラへ顔を向ける
					phSecondaryAdditionalFaceEffectChecks = new WFCheckBox[3];

					phSecondaryAdditionalFaceEffectChecks[0] = hFaceWindow.CheckOpenMouse;
					phSecondaryAdditionalFaceEffectChecks[1] = hFaceWindow.CheckBoxEyeToCamera;
					phSecondaryAdditionalFaceEffectChecks[2] = hFaceWindow.CheckBoxFaceToCamera; 

					// Secondary state arrays start all false; AdditionalEffect overwrites Old from
					// the live boxes before comparing, so these starting values are not read.
					pflgSecondaryNewAdditionalFaceEffectState = new bool[phSecondaryAdditionalFaceEffectChecks.Length];
					pflgSecondaryOldAdditionalFaceEffectState = new bool[phSecondaryAdditionalFaceEffectChecks.Length];


					// 拡張ロック
					var hHeadLockState = hHeadLockManagerRef.GetHeadLockState(hMaid);
					// Head-lock New and Old start equal, so the first pass pushes nothing; when
					// the maid has no head-lock state these arrays keep their previous contents.
					if (hHeadLockState != null)
					{
						flgNewHeadLockActiveState = hHeadLockState.flgEnableLock;
						flgOldHeadLockActiveState = hHeadLockState.flgEnableLock;

						pflgNewHeadLockGizmoState = hHeadLockState.GetShowGizmoStates();
						pflgOldHeadLockGizmoState = hHeadLockState.GetShowGizmoStates();
						pflgNewHeadLockEyeEffectState = hHeadLockState.GetEyeLockModeStates();
						pflgOldHeadLockEyeEffectState = hHeadLockState.GetEyeLockModeStates();
		
					}

					// ModParameters
					{
						// The Mod list is every morph key not in any table here or in
						// OutsideParams, sorted with the default string comparer. A morph with
						// keys eyeclose, hoho and extra1 yields just extra1.
						HashSet<string> tempKeySet = new HashSet<string>();

						foreach (string key in FaceParamEyes) tempKeySet.Add(key);
						foreach (string key in FaceParamBrows) tempKeySet.Add(key);
						foreach (string key in FaceParamMouths) tempKeySet.Add(key);
						foreach (string key in ExFaceParamEyes) tempKeySet.Add(key);
						foreach (string key in ExFaceParamBrows) tempKeySet.Add(key);
						foreach (string key in ExFaceParamMouths) tempKeySet.Add(key);
						foreach (string key in OutsideParams) tempKeySet.Add(key);

						List<string> tempModStrings = new List<string>();
						foreach (string name in hMaid.body0.Face.morph.hash.Keys)
						{
							if (!tempKeySet.Contains(name))
							{
								tempModStrings.Add(name);
							}
						}
						tempModStrings.Sort();

						this.ppszModExtraParameters = tempModStrings.ToArray();
						this.nModExtraParameterCount = this.ppszModExtraParameters.Length;
						this.pnModExtraIndexs = new int[this.ppszModExtraParameters.Length];

						// Stores each mod key's blend-shape index from the same hash the names
						// were taken from.
						for (i = 0; i < ppszModExtraParameters.Length; ++i)
						{
							if (hMorph.hash.ContainsKey(ppszModExtraParameters[i]))
							{
								pnModExtraIndexs[i] = (int)hMorph.hash[ppszModExtraParameters[i]];
							}
							else
							{
								pnModExtraIndexs[i] = -1;
							}
						}
					}

					// Recorded last, so the cache marks this maid resolved only after every table
					// is filled.
					pszOldMaidGUID = hMaid.status.guid;
				}
			}
		}

		/// <summary>
		/// Resolves indices, then draws the header row and the body of the active group for the
		/// selected maid; with no maid only a notice is shown. R, C and P clear, copy and paste the
		/// active section through ConvertModeFlg, and File has no such buttons.
		/// </summary>
		public void DrawSliders(Maid hMaid)
		{
			if (hMaid != null)
			{
				UpdateMaidMasterParameters(hMaid);

				GUILayout.BeginHorizontal();
				switch (flgActiveFaceGroup)
				{
					case EFaceSettingMode.Eye:
					case EFaceSettingMode.Brow:
					case EFaceSettingMode.Mouth:
					case EFaceSettingMode.Additional:
						if (GUILayout.Button("R", GUILayout.Width(20))) ClearParam(hMaid, ConvertModeFlg(flgActiveFaceGroup));
						// The mode value indexes ppszFaceCategoryName; Eye through Additional are
						// 1-4, all within the array.
						GUILayout.Label(ppszFaceCategoryName[(int)flgActiveFaceGroup], hStyleLabelTitle);
						GUILayout.FlexibleSpace();
						if (GUILayout.Button("C", GUILayout.Width(20))) CopyParam(hMaid, ConvertModeFlg(flgActiveFaceGroup));
						if (GUILayout.Button("P", GUILayout.Width(20))) PasteParam(hMaid, ConvertModeFlg(flgActiveFaceGroup));
						break;
					case EFaceSettingMode.Mod:
						if (GUILayout.Button("R", GUILayout.Width(20))) ClearParam(hMaid, ConvertModeFlg(flgActiveFaceGroup));

						// Mod has no category name entry, so its header shows the number of mod
						// keys, such as Count.3.
						string group_name = string.Format("Count.{0}", nModExtraParameterCount);
						
						GUILayout.Label(group_name, hStyleLabelTitle);
						GUILayout.FlexibleSpace();
						if (GUILayout.Button("C", GUILayout.Width(20))) CopyParam(hMaid, ConvertModeFlg(flgActiveFaceGroup));
						if (GUILayout.Button("P", GUILayout.Width(20))) PasteParam(hMaid, ConvertModeFlg(flgActiveFaceGroup));
						break;
					case EFaceSettingMode.File:
						GUILayout.Label(ppszFaceCategoryName[(int)flgActiveFaceGroup], hStyleLabelTitle);
						break;
				}
				GUILayout.Space(8);
				GUILayout.EndHorizontal();
				GUILayout.Space(3);

				GUILayout.BeginHorizontal();
				GUILayout.Space(5);
				GUILayout.BeginVertical();

				switch (flgActiveFaceGroup)
				{
					case EFaceSettingMode.Eye:
						StandardFaceSliders(pnFaceIndexEyes, FaceNameEyes);
						ExtraFaceSliders(hMaid, pnExFaceIndexEyes, ExFaceNameEyes);
						break;
					case EFaceSettingMode.Brow:
						StandardFaceSliders(pnFaceIndexBrows, FaceNameBrows);
						ExtraFaceSliders(hMaid, pnExFaceIndexBrows, ExFaceNameBrows);
						break;
					case EFaceSettingMode.Mouth:
						StandardFaceSliders(pnFaceIndexMouths, FaceNameMouths);
						ExtraFaceSliders(hMaid, pnExFaceIndexMouths, ExFaceNameMouths);
						break;
					case EFaceSettingMode.Additional:
						AdditionalEffect(hMaid);
						break;
					case EFaceSettingMode.File:
						FaceConfigFile(hMaid);
						break;
					case EFaceSettingMode.Mod:
						ModSliders(hMaid, pnModExtraIndexs, ppszModExtraParameters);
						break;
				}

				GUILayout.EndVertical();
				GUILayout.Space(5);
				GUILayout.EndHorizontal();
			}
			else
			{
				GUILayout.BeginHorizontal();
				GUILayout.Space(10);
				GUILayout.Label("メイドが選択されていません");
				GUILayout.EndHorizontal();
			}


		}

		// 基準シェイプキー（フォトモードエディットメニューと対応したスライダー欄）
		protected void StandardFaceSliders(int[] indexs, string[] names)
		{
			// Rows for keys the window lacks are skipped entirely. The slider writes back into the
			// face window's own slider object each pass with range 0 to 1, so the game's window
			// holds the same value.
			for (int i = 0; i < indexs.Length; ++i)
			{
				if (indexs[i] >= 0)
				{
					var phData = phStandardFaceParamSliders[indexs[i]];

					GUILayout.BeginHorizontal();
					GUILayout.Label(names[i], hStyleLabelTitle);
					GUILayout.FlexibleSpace();
					GUILayout.Label(phData.Object.value.ToString("G5"), hStyleLabelValue, GUILayout.Width(80));
					GUILayout.Space(5);
					GUILayout.EndHorizontal();
					GUILayout.BeginHorizontal();
					GUILayout.Space(3);
					float value = GUILayout.HorizontalSlider(phData.Object.value, 0f, 1f);
					phData.Object.value = value;
					GUILayout.EndHorizontal();
					GUILayout.Space(3);
				}
			}
		}

		// 拡張シェイプキー（エディットメニューに無いシェイプキーを直接操作するスライダー欄）
		protected void ExtraFaceSliders(Maid hMaid, int[] indexs, string[] names)
		{
			// Extended values live in the maid's active blend set: the store data id gives the
			// PhotoFaceData whose setting_name keys dicBlendSet; if no such set exists nothing is
			// drawn.
			Dictionary<string, string> data = hFaceWindow.GetMaidStoreData(hMaid);
			PhotoFaceData maidData = PhotoFaceData.Get(long.Parse(data["id"]));
			TMorph hMorph = hMaid.body0.Face.morph;

            Dictionary<string, float[]> dic = hMorph.dicBlendSet;
			if (!dic.ContainsKey(maidData.setting_name)) return;
			float[] value = dic[maidData.setting_name];

			// Each index is a position in that float array; the slider edits the entry in place,
			// so the change lands in the set without any further call.
			for (int i = 0; i < indexs.Length; ++i)
			{
				if (indexs[i] >= 0)
				{
					float phValue = value[indexs[i]];

					GUILayout.BeginHorizontal();
					GUILayout.Label(names[i], hStyleLabelTitle);
					GUILayout.FlexibleSpace();
					GUILayout.Label(phValue.ToString("G5"), hStyleLabelValue, GUILayout.Width(80));
					GUILayout.Space(5);
					GUILayout.EndHorizontal();
					GUILayout.BeginHorizontal();
					GUILayout.Space(3);
					phValue = GUILayout.HorizontalSlider(phValue, 0f, 1f);
					GUILayout.EndHorizontal();

					value[indexs[i]] = phValue;

				}
				else
				{
					// Unresolved keys show -.- and a note; the negative spaces pull the note up
					// under the label.
					GUILayout.BeginHorizontal();
					GUILayout.Label(names[i], hStyleLabelTitle);
					GUILayout.FlexibleSpace();
					GUILayout.Label("-.-", hStyleLabelValue, GUILayout.Width(80));
					GUILayout.Space(5);
					GUILayout.EndHorizontal();
					GUILayout.Space(-3);
					GUILayout.BeginHorizontal();
					GUILayout.Label("　対応キーがありません。", hStyleLabelNotFound);
					GUILayout.EndHorizontal();
					GUILayout.Space(-2);
				}
			}
		}

		// Modスライダー
		protected void ModSliders(Maid hMaid, int[] indexs, string[] names)
		{
			// With no mod keys a message replaces the list. Otherwise the blend set is found as in
			// ExtraFaceSliders, and each key gets a 0-1 slider inside a scroll view that edits the
			// array in place.
			if (ppszModExtraParameters.Length == 0)
			{
				GUILayout.BeginHorizontal();
				GUILayout.Space(5);
				GUILayout.Label("追加パラメータはありません");
				GUILayout.EndHorizontal();
                return;
			}

			Dictionary<string, string> data = hFaceWindow.GetMaidStoreData(hMaid);
			PhotoFaceData maidData = PhotoFaceData.Get(long.Parse(data["id"]));
			TMorph hMorph = hMaid.body0.Face.morph;

			Dictionary<string, float[]> dic = hMorph.dicBlendSet;
			if (!dic.ContainsKey(maidData.setting_name)) return;
			float[] value = dic[maidData.setting_name];

			// Scroll position is kept in a field so it survives between GUI passes.
			hModSliderPanelScroll = GUILayout.BeginScrollView(hModSliderPanelScroll);

			for (int i = 0; i < indexs.Length; ++i)
			{
				if (indexs[i] >= 0)
				{
					float phValue = value[indexs[i]];

					GUILayout.BeginHorizontal();
					GUILayout.Label(names[i], hStyleLabelTitle);
					GUILayout.FlexibleSpace();
					GUILayout.Label(phValue.ToString("G5"), hStyleLabelValue, GUILayout.Width(80));
					GUILayout.Space(5);
					GUILayout.EndHorizontal();
					GUILayout.BeginHorizontal();
					GUILayout.Space(3);
					phValue = GUILayout.HorizontalSlider(phValue, 0f, 1f);
					GUILayout.EndHorizontal();

					value[indexs[i]] = phValue;

				}
				else
				{
					GUILayout.BeginHorizontal();
					GUILayout.Label(names[i], hStyleLabelTitle);
					GUILayout.FlexibleSpace();
					GUILayout.Label("-.-", hStyleLabelValue, GUILayout.Width(80));
					GUILayout.Space(5);
					GUILayout.EndHorizontal();
					GUILayout.Space(-3);
					GUILayout.BeginHorizontal();
					GUILayout.Label("　対応キーがありません。", hStyleLabelNotFound);
					GUILayout.EndHorizontal();
					GUILayout.Space(-2);
				}
			}

			GUILayout.EndScrollView();
			GUILayout.BeginHorizontal();
			GUILayout.Space(3);
			GUILayout.EndHorizontal();
		}

		// フォトモードエディットメニューにあるチェックボックスを基準にした独自機能ボタンの追加
		protected void AdditionalEffect(Maid hMaid)
		{
			// Old states are taken from the live boxes and from the previous New arrays before any
			// toggle is drawn, so the comparisons at the end see only what changed during this
			// pass.
			for (int i = 0; i < pflgPrimaryOldAdditionalFaceEffectState.Length; ++i)
				pflgPrimaryOldAdditionalFaceEffectState[i] = phPrimaryAdditionalFaceEffectChecks[i].check;
			for (int i = 0; i < pflgSecondaryOldAdditionalFaceEffectState.Length; ++i)
				pflgSecondaryOldAdditionalFaceEffectState[i] = phSecondaryAdditionalFaceEffectChecks[i].check;

			flgOldHeadLockActiveState = flgNewHeadLockActiveState;
			for (int i = 0; i < pflgOldHeadLockGizmoState.Length; ++i) pflgOldHeadLockGizmoState[i] = pflgNewHeadLockGizmoState[i];
			for (int i = 0; i < pflgOldHeadLockEyeEffectState.Length; ++i) pflgOldHeadLockEyeEffectState[i] = pflgNewHeadLockEyeEffectState[i];
			flgOldSyncEyeScale = flgNewSyncEyeScale;

			GUILayout.BeginHorizontal();
			// Toggles write straight into the game's checkbox objects; the rows hold indices 0-3,
			// 4-7, and 8 onward followed by the mouth-open box.
			for (int i = 0; i < 4; ++i)
				phPrimaryAdditionalFaceEffectChecks[i].check = GUILayout.Toggle(phPrimaryAdditionalFaceEffectChecks[i].check,
					AdditionalFaceEffectNames[i],
					GUILayout.Width(70));

			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			for (int i = 4; i < 8; ++i)
				phPrimaryAdditionalFaceEffectChecks[i].check = GUILayout.Toggle(phPrimaryAdditionalFaceEffectChecks[i].check,
					AdditionalFaceEffectNames[i],
					GUILayout.Width(70));

			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			for (int i = 8; i < phPrimaryAdditionalFaceEffectChecks.Length; ++i)
				phPrimaryAdditionalFaceEffectChecks[i].check = GUILayout.Toggle(phPrimaryAdditionalFaceEffectChecks[i].check,
					AdditionalFaceEffectNames[i],
					GUILayout.Width(70));

			phSecondaryAdditionalFaceEffectChecks[0].check =
				GUILayout.Toggle(phSecondaryAdditionalFaceEffectChecks[0].check,
					"口を開ける",
					GUILayout.Width(70));

			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.Space(3);
			GUILayout.BeginHorizontal();
			phSecondaryAdditionalFaceEffectChecks[1].check =
				GUILayout.Toggle(phSecondaryAdditionalFaceEffectChecks[1].check,
					"視線追従",
					GUILayout.Width(144));

			// Highlight removal is not a game checkbox: when the toggle's result differs from the
			// stored flag, ChangeEyeHighlightState flips it.
			bool flgRemove0 = GetCurrentRemoveHighlightState(hMaid);
			bool flgRemove1 = GUILayout.Toggle(GetCurrentRemoveHighlightState(hMaid), "ハイライト消去", GUILayout.Width(110));

			if (flgRemove1 != flgRemove0) ChangeEyeHighlightState(hMaid);

            // Blink cancel is written back to the manager every pass, changed or not.
            bool flgCancelMabataki = hHeadLockManagerRef.GetCancelMabatakiState(hMaid);
            bool flgCancelMabataki1 = GUILayout.Toggle(flgCancelMabataki, "まばたき停止", GUILayout.Width(110));
            hHeadLockManagerRef.SetCancelMabatakiState(hMaid, flgCancelMabataki1);


			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			phSecondaryAdditionalFaceEffectChecks[2].check = GUILayout.Toggle(
				phSecondaryAdditionalFaceEffectChecks[2].check,
				"カメラへ顔を向ける");
			GUILayout.EndHorizontal();

			WindowPartsInputSliderSet.SliderAndInputSet hP;
			float temp;


			// The slider value is read whether or not its row is shown, and rows are hidden while
			// face-to-camera is checked. Range is -1 to 1, and R resets just that axis to 0.
			hP = hFaceWindow.SliderFaceToX.SliderAndInput[0];
			temp = hP.Object.value;

			if (!phSecondaryAdditionalFaceEffectChecks[2].check)
			{
				GUILayout.BeginHorizontal();
				if (GUILayout.Button("R", GUILayout.Width(20)))
					ClearParam(hMaid, FaceParameters.ECopyPasteSection.FaceSlideX);

				GUILayout.Label("顔向き左右");
				GUILayout.FlexibleSpace();
				GUILayout.Label(temp.ToString("G9"), hStyleLabelValue);
				GUILayout.EndHorizontal();
				GUILayout.Space(3);
				GUILayout.BeginHorizontal();
				hP.Object.value = GUILayout.HorizontalSlider(temp, -1f, 1f);
				GUILayout.EndHorizontal();
				GUILayout.Space(3);
			}

			hP = hFaceWindow.SliderFaceToY.SliderAndInput[0];
			temp = hP.Object.value;

			if (!phSecondaryAdditionalFaceEffectChecks[2].check)
			{
				GUILayout.BeginHorizontal();
				if (GUILayout.Button("R", GUILayout.Width(20)))
					ClearParam(hMaid, FaceParameters.ECopyPasteSection.FaceSlideY);
				GUILayout.Label("顔向き上下");
				GUILayout.FlexibleSpace();
				GUILayout.Label(temp.ToString("G9"), hStyleLabelValue);
				GUILayout.EndHorizontal();
				GUILayout.Space(3);
				GUILayout.BeginHorizontal();
				hP.Object.value = GUILayout.HorizontalSlider(temp, -1f, 1f);
				GUILayout.EndHorizontal();
			}

			GUILayout.Space(12);

			// 拡張メニュー
			GUILayout.BeginHorizontal();
			// R, C and P here act on the head-lock manager's own settings, not on hClipboard.
			if (GUILayout.Button("R", GUILayout.Width(20))) hHeadLockManagerRef.ResetHeadLockParams(hMaid);
			GUILayout.Label(HeadLockSectionName, hStyleLabelTitle);
			GUILayout.FlexibleSpace();
			if (GUILayout.Button("C", GUILayout.Width(20))) hHeadLockManagerRef.CopyHeadLockParams(hMaid);
			if (GUILayout.Button("P", GUILayout.Width(20))) hHeadLockManagerRef.PasteHeadLockParams(hMaid);
			GUILayout.Space(8);
			GUILayout.EndHorizontal();
			GUILayout.Space(3);

			GUILayout.BeginHorizontal();
			// The detail rows follow the manager's current state, not this pass's toggle result,
			// so they appear on the pass after enabling.
			bool flgActiveState = hHeadLockManagerRef.GetActiveHeadLockState(hMaid);
			flgNewHeadLockActiveState = GUILayout.Toggle(flgActiveState, HeadLockActiveName, GUILayout.Width(80));
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.Space(3);

			if (flgActiveState)
			{
				GUILayout.BeginHorizontal();
				GUILayout.Label("　回転表示：", hStyleLabelTitle);
				// Gizmo toggles start from the manager's states and store their results in the New
				// array for the comparison at the end.
				bool[] gizmoStates = hHeadLockManagerRef.GetGizmoStates(hMaid);
				for (int i = 0; i < pflgNewHeadLockGizmoState.Length; ++i)
				{
					pflgNewHeadLockGizmoState[i] = GUILayout.Toggle(gizmoStates[i], HeadLockGizmoNames[i], GUILayout.Width(50));
				}
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();

				GUILayout.BeginHorizontal();
				GUILayout.Label("　眼球制御：", hStyleLabelTitle);
				// Eye effect acts as a radio group: New is reset to one-hot at the manager's mode,
				// then toggled. With mode 1 active, clicking box 3 gives F,T,F,T,F; only box 3
				// differs from Old and is true, so SetEyeEffectState(3) runs. Unchecking the
				// active box sends nothing.
				int i_index = (int)hHeadLockManagerRef.GetEyeEffectState(hMaid);
				for (int i = 0; i < pflgNewHeadLockEyeEffectState.Length; ++i) pflgNewHeadLockEyeEffectState[i] = (i == i_index);
				for (int i = 0; i < pflgNewHeadLockEyeEffectState.Length; ++i)
				{
					pflgNewHeadLockEyeEffectState[i] = GUILayout.Toggle(pflgNewHeadLockEyeEffectState[i], HeadLockEyeEffectNames[i], GUILayout.Width(50));
				}
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();

				GUILayout.Space(3);
			}

			GUILayout.BeginHorizontal();
			// The sync flag is read from the manager; the label and second slider below follow
			// this pass's toggle result.
			bool flgSyncEyeScale = hHeadLockManagerRef.GetActiveSyncEyeScale(hMaid);
			flgNewSyncEyeScale = GUILayout.Toggle(flgSyncEyeScale, SyncEyeScaleName, GUILayout.Width(160));
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();

			// Index 0 is read with false and labelled EyeScaleNames[0], or the single label while
			// synced; index 1 is read with true.
			float[] pfValues = new float[2];
			pfValues[0] = hHeadLockManagerRef.GetEyeScales(hMaid, false);
			pfValues[1] = hHeadLockManagerRef.GetEyeScales(hMaid, true);

			GUILayout.BeginHorizontal();
			if (GUILayout.Button("R", GUILayout.Width(20))) hHeadLockManagerRef.ResetEyeScaleParams(hMaid, false);
			GUILayout.Label(flgNewSyncEyeScale ? EyeScaleSingleName : EyeScaleNames[0]);
			GUILayout.FlexibleSpace();
			GUILayout.Label(pfValues[0].ToString("G9"), hStyleLabelValue);
			if (GUILayout.Button("C", GUILayout.Width(20))) hHeadLockManagerRef.CopyEyeScaleParams(hMaid, false);
			if (GUILayout.Button("P", GUILayout.Width(20))) hHeadLockManagerRef.PasteEyeScaleParams(hMaid, false);
			GUILayout.Space(8);
			GUILayout.EndHorizontal();
			GUILayout.Space(3);

			GUILayout.BeginHorizontal();
			// The slider's left end is 1.0 and its right end 0.1; pfValues goes to SetEyeScale at
			// the end even when unchanged, and while synced pfValues[1] keeps the value read
			// above.
			pfValues[0] = GUILayout.HorizontalSlider(hHeadLockManagerRef.GetEyeScales(hMaid, false), 1.0f, 0.1f);
			GUILayout.EndHorizontal();
			GUILayout.Space(3);

			if (!flgNewSyncEyeScale)
			{
				GUILayout.BeginHorizontal();
				if (GUILayout.Button("R", GUILayout.Width(20))) hHeadLockManagerRef.ResetEyeScaleParams(hMaid, true);
				GUILayout.Label(EyeScaleNames[1]);
				GUILayout.FlexibleSpace();
				GUILayout.Label(pfValues[1].ToString("G9"), hStyleLabelValue);
				if (GUILayout.Button("C", GUILayout.Width(20))) hHeadLockManagerRef.CopyEyeScaleParams(hMaid, true);
				if (GUILayout.Button("P", GUILayout.Width(20))) hHeadLockManagerRef.PasteEyeScaleParams(hMaid, true);
				GUILayout.Space(8);
				GUILayout.EndHorizontal();
				GUILayout.Space(3);

				GUILayout.BeginHorizontal();
				pfValues[1] = GUILayout.HorizontalSlider(hHeadLockManagerRef.GetEyeScales(hMaid, true), 1.0f,  0.1f);
				GUILayout.EndHorizontal();
				GUILayout.Space(3);
			}

			// チェックボックスの結果を見て、ボタンのハンドルを叩く
			// primary
			for (int i = 0; i < pflgPrimaryNewAdditionalFaceEffectState.Length; ++i)
				pflgPrimaryNewAdditionalFaceEffectState[i] = phPrimaryAdditionalFaceEffectChecks[i].check;
			// A primary box whose state differs from the pass start is passed to
			// OnClickCheckBoxAddOption, so the face window's own handler processes the change.
			for (int i = 0; i < pflgPrimaryNewAdditionalFaceEffectState.Length; ++i)
				if (pflgPrimaryOldAdditionalFaceEffectState[i] != pflgPrimaryNewAdditionalFaceEffectState[i])
				{
					hFaceWindow.OnClickCheckBoxAddOption(phPrimaryAdditionalFaceEffectChecks[i]);
				}

			// secondary
			for (int i = 0; i < pflgSecondaryNewAdditionalFaceEffectState.Length; ++i)
				pflgSecondaryNewAdditionalFaceEffectState[i] = phSecondaryAdditionalFaceEffectChecks[i].check;
			// Secondary boxes go through OnClickCheckBox instead, again only when changed.
			for (int i = 0; i < pflgSecondaryNewAdditionalFaceEffectState.Length; ++i)
				if (pflgSecondaryOldAdditionalFaceEffectState[i] != pflgSecondaryNewAdditionalFaceEffectState[i])
				{
					hFaceWindow.OnClickCheckBox(phSecondaryAdditionalFaceEffectChecks[i]);
				}

			// ロック設定のチェック
			if(flgOldHeadLockActiveState != flgNewHeadLockActiveState)
				hHeadLockManagerRef.SetActiveHeadLockState(hMaid, flgNewHeadLockActiveState);
			// Head-lock changes are pushed only for values that differ, each through its own
			// setter.
			for (int i = 0; i < pflgOldHeadLockGizmoState.Length; ++i)
				if (pflgOldHeadLockGizmoState[i] != pflgNewHeadLockGizmoState[i])
				{
					hHeadLockManagerRef.SetGizmoState(hMaid, i, pflgNewHeadLockGizmoState[i]);
				}

			for (int i = 0; i < pflgOldHeadLockEyeEffectState.Length; ++i)
			{
				if (pflgOldHeadLockEyeEffectState[i] != pflgNewHeadLockEyeEffectState[i] && pflgNewHeadLockEyeEffectState[i])
				{
					hHeadLockManagerRef.SetEyeEffectState(hMaid, i);
				}
			}
			if (flgOldSyncEyeScale != flgNewSyncEyeScale)
				hHeadLockManagerRef.SetSyncEyeScale(hMaid, flgNewSyncEyeScale);

			hHeadLockManagerRef.SetEyeScale(hMaid, pfValues);
		}

		// コンフィグファイル操作関連
		protected void FaceConfigFile(Maid hMaid)
		{
			// Returns early when the face window has no store data for the maid. The category
			// field resets to the maid data's name whenever that name differs from the last
			// default, replacing any edit.
			Dictionary<string, string> data = hFaceWindow.GetMaidStoreData(hMaid);
			if (data == null) return;
			PhotoFaceData maidData = PhotoFaceData.Get(long.Parse(data["id"]));
			if (pszConfigCategoryDefault != maidData.name) pszConfigCategoryName = pszConfigCategoryDefault = maidData.name;

			// UI ロード用
			GUILayout.BeginHorizontal();
			GUILayout.Label("設定ファイルLOAD", hStyleLabelTitle);
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			// Button label and action swap with the panel state.
			if (flgShowLoadPanel)
			{
				if (GUILayout.Button("ロード画面を閉じる")) CloseLoadFaceConfigFilePanel();
			}
			else
			{
				if (GUILayout.Button("ロード画面を表示")) OpenLoadFaceConfigFilePanel();
			}
			GUILayout.EndHorizontal();
			GUILayout.Space(5);

			// UI セーブ用
			GUILayout.BeginHorizontal();
			GUILayout.Label("設定ファイルSAVE", hStyleLabelTitle);
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("分類", hStyleLabelTitle, GUILayout.Width(40));
			pszConfigCategoryName = GUILayout.TextField(pszConfigCategoryName, 20);
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("名前", hStyleLabelTitle, GUILayout.Width(40));
			pszConfigFileName = GUILayout.TextField(pszConfigFileName, 20);
			GUILayout.EndHorizontal();
			GUILayout.Space(3);
			GUILayout.BeginHorizontal();
			// Saves with whatever the category and name fields hold at click time.
			if (GUILayout.Button("表情設定ファイル保存")) SaveFaceConfigFile(hMaid);
			GUILayout.EndHorizontal();
		}
		
		/// <summary>
		/// Arrow buttons move the panel to the left or right side through flgLoadPanelPosition; the
		/// × buttons only clear flgShowLoadPanel, while CloseLoadFaceConfigFilePanel also calls
		/// CloseFaceFileFolder.
		/// </summary>
		public void DrawUILoadPanel(Maid hMaid)
		{
			GUILayout.BeginHorizontal();
			if (GUILayout.Button("≪", GUILayout.Width(20))) flgLoadPanelPosition = FaceManager.ELoadPanelPosition.Left;
			if (GUILayout.Button("×", GUILayout.Width(20))) flgShowLoadPanel = false;
			GUILayout.FlexibleSpace();
			if (GUILayout.Button("×", GUILayout.Width(20))) flgShowLoadPanel = false;
			if (GUILayout.Button("≫", GUILayout.Width(20))) flgLoadPanelPosition = FaceManager.ELoadPanelPosition.Right;
			GUILayout.EndHorizontal();

			hLoadPanelScroll = GUILayout.BeginScrollView(hLoadPanelScroll);
			DrawUILoadPanelFileAndCategorys(hMaid);
			GUILayout.EndScrollView();
		}

		// ロードパネル　分類、画像
		protected void DrawUILoadPanelFileAndCategorys(Maid hMaid)
		{
			// Thumbnails are 74 wide and at most 102 high; the negative spaces tighten the gaps
			// between rows and captions.
			int nWidth = 74;
			int nHeight = 102;
			int nFontSize = 12;
			float fSpace = -6;
			float fSpaceExtra = -4;

			int i;

			// Nothing is drawn until the file manager has filled hDicLoadFiles; each category gets
			// a title and rows of thumbnails.
			if (hFaceFileManager.hDicLoadFiles != null)
			{
				foreach (KeyValuePair<string, List<FaceConfigFileInfo>> hPair in hFaceFileManager.hDicLoadFiles)
				{
					GUILayout.BeginHorizontal();
					GUILayout.Label(hPair.Key, hStyleLabelTitle);
					GUILayout.EndHorizontal();
					GUILayout.Space(fSpaceExtra);
					GUILayout.BeginHorizontal();
					FaceConfigFileInfo[] phInfos = hPair.Value.ToArray();

					for (i = 0; i < phInfos.Length; ++i)
					{
						GUILayout.BeginVertical();

						// Clicking a thumbnail applies that file's parameters to the maid at once
						// through AttachSelectedFaceConfigFile.
						if (GUILayout.Button(phInfos[i].hSmallThumb, GUILayout.Width(nWidth), GUILayout.MaxHeight(nHeight)))
						{
							AttachSelectedFaceConfigFile(hMaid, phInfos[i].hFaceParam);
						}

						GUILayout.Space(fSpace);

						GUILayout.Label(phInfos[i].pszName, hStyleLabelLoadFileName, GUILayout.Width(nWidth), GUILayout.MaxHeight(nFontSize));

						GUILayout.EndVertical();
						// After every fourth item the row is closed and a new one opened, so six
						// files give rows of four and two.
						if (i % 4 == 3)
						{
							GUILayout.FlexibleSpace();
							GUILayout.EndHorizontal();
							GUILayout.Space(fSpaceExtra);
							GUILayout.BeginHorizontal();
						}
					}
					GUILayout.FlexibleSpace();
					GUILayout.EndHorizontal();
					GUILayout.Space(fSpaceExtra + 2);
				}
			}
		}

		/// <summary>
		/// Lets the file manager open its folder, then shows the panel;
		/// CloseLoadFaceConfigFilePanel does the reverse.
		/// </summary>
		public void OpenLoadFaceConfigFilePanel()
		{
			hFaceFileManager.OpenFaceFileFolder();
			flgShowLoadPanel = true;
		}

		public void CloseLoadFaceConfigFilePanel()
		{
			flgShowLoadPanel = false;
			hFaceFileManager.CloseFaceFileFolder();
		}

		/// <summary>
		/// Maps the UI group to a clipboard section; File and none map to None, for which
		/// ClearParam, CopyParam and PasteParam have no case.
		/// </summary>
		public FaceParameters.ECopyPasteSection ConvertModeFlg(EFaceSettingMode mode)
		{
			FaceParameters.ECopyPasteSection hResult;
			switch (mode)
			{
				case EFaceSettingMode.Eye:
					hResult = FaceParameters.ECopyPasteSection.Eye;
					break;
				case EFaceSettingMode.Brow:
					hResult = FaceParameters.ECopyPasteSection.Brow;
					break;
				case EFaceSettingMode.Mouth:
					hResult = FaceParameters.ECopyPasteSection.Mouth;
					break;
				case EFaceSettingMode.Additional:
					hResult = FaceParameters.ECopyPasteSection.Additional;
					break;
				case EFaceSettingMode.Mod:
					hResult = FaceParameters.ECopyPasteSection.Mod;
					break;
				default:
					hResult = FaceParameters.ECopyPasteSection.None;
					break;
			}

			return hResult;
		}

		/// <summary>
		/// Resets one section: standard sliders to their ResetNum, extended values to the game's
		/// backup copy of the blend set. Returns without change if the active blend set is missing.
		/// </summary>
		public void ClearParam(Maid hMaid, FaceParameters.ECopyPasteSection mode)
		{
			Dictionary<string, string> data = hFaceWindow.GetMaidStoreData(hMaid);
			PhotoFaceData maidData = PhotoFaceData.Get(long.Parse(data["id"]));
			TMorph hMorph = hMaid.body0.Face.morph;
			Dictionary<string, float[]> dic = hMorph.dicBlendSet;
			if (!dic.ContainsKey(maidData.setting_name)) return;
			float[] value = dic[maidData.setting_name];

			WindowPartsFaceMorph hWindowPartsFaceMorph = hFaceWindow.FaceMorphInput;
			Type t = hWindowPartsFaceMorph.GetType();
			// backupBlendSets is a non-public field of the face morph window keyed by maid GUID,
			// then setting name; a missing entry makes the indexer throw.
			FieldInfo field = t.GetField("backupBlendSets", BindingFlags.NonPublic | BindingFlags.Instance);
			Dictionary<string, Dictionary<string, float[]>> backupScopes = (Dictionary<string, Dictionary<string, float[]>>)field.GetValue(hWindowPartsFaceMorph);

			float[] backupValue = backupScopes[hMaid.status.guid][maidData.setting_name];

			int i;

			switch (mode)
			{
				case FaceParameters.ECopyPasteSection.Eye:
					for (i = 0; i < pnFaceIndexEyes.Length; ++i)
					{
						phStandardFaceParamSliders[pnFaceIndexEyes[i]].Object.value = phStandardFaceParamSliders[pnFaceIndexEyes[i]].Object.ResetNum;
					}

					for (i = 0; i < pnExFaceIndexEyes.Length; ++i)
					{
						if (pnExFaceIndexEyes[i] >= 0)
							value[pnExFaceIndexEyes[i]] = backupValue[pnExFaceIndexEyes[i]];
					}
					break;
				case FaceParameters.ECopyPasteSection.Brow:
					for (i = 0; i < pnFaceIndexBrows.Length; ++i)
					{
						phStandardFaceParamSliders[pnFaceIndexBrows[i]].Object.value = phStandardFaceParamSliders[pnFaceIndexBrows[i]].Object.ResetNum;
					}

					for (i = 0; i < pnExFaceIndexBrows.Length; ++i)
					{
						if (pnExFaceIndexBrows[i] >= 0)
							value[pnExFaceIndexBrows[i]] = backupValue[pnExFaceIndexBrows[i]];
					}
					break;
				case FaceParameters.ECopyPasteSection.Mouth:
					for (i = 0; i < pnFaceIndexMouths.Length; ++i)
					{
						phStandardFaceParamSliders[pnFaceIndexMouths[i]].Object.value = phStandardFaceParamSliders[pnFaceIndexMouths[i]].Object.ResetNum;
					}

					for (i = 0; i < pnExFaceIndexMouths.Length; ++i)
					{
						if (pnExFaceIndexMouths[i] >= 0)
							value[pnExFaceIndexMouths[i]] = backupValue[pnExFaceIndexMouths[i]];
					}
					break;

				// Every primary box is unchecked before the handlers run. Secondary boxes become
				// mouth open off, eye follow on and face to camera on, then the highlight is
				// restored, both face direction sliders zeroed and blink cancel cleared.
				case FaceParameters.ECopyPasteSection.Additional:
					for (i = 0; i < phPrimaryAdditionalFaceEffectChecks.Length; ++i)
						phPrimaryAdditionalFaceEffectChecks[i].check = false;

					hFaceWindow.OnClickCheckBoxAddOption(OneOfTriplet_WFCheckBox(0, phPrimaryAdditionalFaceEffectChecks));
					hFaceWindow.OnClickCheckBoxAddOption(phPrimaryAdditionalFaceEffectChecks[0]);
					hFaceWindow.OnClickCheckBoxAddOption(phPrimaryAdditionalFaceEffectChecks[3]);
					hFaceWindow.OnClickCheckBoxAddOption(phPrimaryAdditionalFaceEffectChecks[4]);
					for (i = 7; i < phPrimaryAdditionalFaceEffectChecks.Length; ++i)
						hFaceWindow.OnClickCheckBoxAddOption(phPrimaryAdditionalFaceEffectChecks[i]);

					phSecondaryAdditionalFaceEffectChecks[0].check = false;
					phSecondaryAdditionalFaceEffectChecks[1].check = true;
					phSecondaryAdditionalFaceEffectChecks[2].check = true;

					for (i = 0; i < phSecondaryAdditionalFaceEffectChecks.Length; ++i)
					{
						hFaceWindow.OnClickCheckBox(phSecondaryAdditionalFaceEffectChecks[i]);
					}

					SetEyeHighlightState(hMaid, false);
					hFaceWindow.SliderFaceToX.SliderAndInput[0].Object.value = 0;
					hFaceWindow.SliderFaceToY.SliderAndInput[0].Object.value = 0;

					hHeadLockManagerRef.SetCancelMabatakiState(hMaid, false);
					break;

				case FaceParameters.ECopyPasteSection.FaceSlideX:
					hFaceWindow.SliderFaceToX.SliderAndInput[0].Object.value = 0;
					break;
				case FaceParameters.ECopyPasteSection.FaceSlideY:
					hFaceWindow.SliderFaceToY.SliderAndInput[0].Object.value = 0;
					break;
				// Mod keys are set to 0 rather than restored from a backup.
				case FaceParameters.ECopyPasteSection.Mod:
					for (i = 0; i < pnModExtraIndexs.Length; ++i)
					{
						if (pnModExtraIndexs[i] >= 0)
							value[pnModExtraIndexs[i]] = 0.0f;
					}
					break;
			}
		}

		/// <summary>
		/// Copies one section into hClipboard and sets that section's flag; extended slots whose
		/// key is unresolved keep their earlier clipboard value.
		/// </summary>
		public void CopyParam(Maid hMaid, FaceParameters.ECopyPasteSection mode)
		{
			Dictionary<string, string> data = hFaceWindow.GetMaidStoreData(hMaid);
			PhotoFaceData maidData = PhotoFaceData.Get(long.Parse(data["id"]));
			TMorph hMorph = hMaid.body0.Face.morph;
			Dictionary<string, float[]> dic = hMorph.dicBlendSet;
			if (!dic.ContainsKey(maidData.setting_name)) return;
			float[] value = dic[maidData.setting_name];

			switch (mode)
			{
				case FaceParameters.ECopyPasteSection.Eye:
					for (int i = 0; i < pnFaceIndexEyes.Length; ++i)
					{
						hClipboard.pdFaceParamEyes[i] = phStandardFaceParamSliders[pnFaceIndexEyes[i]].Object.value;
					}

					for (int i = 0; i < pnExFaceIndexEyes.Length; ++i)
					{
						if (pnExFaceIndexEyes[i] >= 0)
							hClipboard.pdExFaceParamEyes[i] = value[pnExFaceIndexEyes[i]];
					}

					hClipboard.SetClipboardFlg(FaceParameters.ECopyPasteSection.Eye, true);
					break;
				case FaceParameters.ECopyPasteSection.Brow:
					for (int i = 0; i < pnFaceIndexBrows.Length; ++i)
					{
						hClipboard.pdFaceParamBrows[i] = phStandardFaceParamSliders[pnFaceIndexBrows[i]].Object.value;
					}


					for (int i = 0; i < pnExFaceIndexBrows.Length; ++i)
					{
						if (pnExFaceIndexBrows[i] >= 0)
							hClipboard.pdExFaceParamBrows[i] = value[pnExFaceIndexBrows[i]];
					}

					hClipboard.SetClipboardFlg(FaceParameters.ECopyPasteSection.Brow, true);
					break;
				case FaceParameters.ECopyPasteSection.Mouth:
					for (int i = 0; i < pnFaceIndexMouths.Length; ++i)
					{
						hClipboard.pdFaceParamMouths[i] = phStandardFaceParamSliders[pnFaceIndexMouths[i]].Object.value;
					}
					
					for (int i = 0; i < pnExFaceIndexMouths.Length; ++i)
					{
						if (pnExFaceIndexMouths[i] >= 0)
							hClipboard.pdExFaceParamMouths[i] = value[pnExFaceIndexMouths[i]];
					}

					hClipboard.SetClipboardFlg(FaceParameters.ECopyPasteSection.Mouth, true);
					break;
				case FaceParameters.ECopyPasteSection.Additional:
					for (int i = 0; i < phPrimaryAdditionalFaceEffectChecks.Length; ++i)
						hClipboard.pflgPrimaryAdditionalFaceState[i] = phPrimaryAdditionalFaceEffectChecks[i].check;

					for (int i = 0; i < phSecondaryAdditionalFaceEffectChecks.Length; ++i)
						hClipboard.pflgSecondaryAdditionalFaceState[i] = phSecondaryAdditionalFaceEffectChecks[i].check;

					// Highlight removal copies as false when the maid has no highlight record.
					if (hDicHighlightState.ContainsKey(hMaid.status.guid))
						hClipboard.flgRemoveHighlight = hDicHighlightState[hMaid.status.guid].flgRemove;
					else
						hClipboard.flgRemoveHighlight = false;

                    hClipboard.hHeadLockState.flgCancelMabataki = hHeadLockManagerRef.GetCancelMabatakiState(hMaid);

					hClipboard.pdTertiaryAdditionalParams[0] = hFaceWindow.SliderFaceToX.SliderAndInput[0].Object.value;
					hClipboard.pdTertiaryAdditionalParams[1] = hFaceWindow.SliderFaceToY.SliderAndInput[0].Object.value;

					hClipboard.SetClipboardFlg(FaceParameters.ECopyPasteSection.Additional, true);
					break;
				case FaceParameters.ECopyPasteSection.FaceSlideX:
					hClipboard.pdTertiaryAdditionalParams[0] = hFaceWindow.SliderFaceToX.SliderAndInput[0].Object.value;
					hClipboard.SetClipboardFlg(FaceParameters.ECopyPasteSection.FaceSlideX, true);
					break;
				case FaceParameters.ECopyPasteSection.FaceSlideY:
					hClipboard.pdTertiaryAdditionalParams[1] = hFaceWindow.SliderFaceToY.SliderAndInput[0].Object.value;
					hClipboard.SetClipboardFlg(FaceParameters.ECopyPasteSection.FaceSlideY, true);
					break;
				case FaceParameters.ECopyPasteSection.Mod:
					{
						// Mod copy replaces the clipboard dictionary and stores values by key
						// name, so pasting works for another maid whose mod list holds the same
						// names at other positions.
						hClipboard.hDicModParameters = new Dictionary<string, float>();
						for (int i = 0; i < pnModExtraIndexs.Length; ++i)
						{
							if (pnModExtraIndexs[i] >= 0)
							{
								string key = this.ppszModExtraParameters[i];
								float val = value[pnModExtraIndexs[i]];
								hClipboard.hDicModParameters.Add(key, val);
							}
						}
					}
					hClipboard.SetClipboardFlg(FaceParameters.ECopyPasteSection.Mod, true);
					break;
			}
		}

		/// <summary>
		/// Writes a clipboard section back when its flag is set: standard values go to the window
		/// sliders, extended ones into the active blend set.
		/// </summary>
		public void PasteParam(Maid hMaid, FaceParameters.ECopyPasteSection mode)
		{
			Dictionary<string, string> data = hFaceWindow.GetMaidStoreData(hMaid);
			PhotoFaceData maidData = PhotoFaceData.Get(long.Parse(data["id"]));
			TMorph hMorph = hMaid.body0.Face.morph;
			Dictionary<string, float[]> dic = hMorph.dicBlendSet;
			if (!dic.ContainsKey(maidData.setting_name)) return;
			float[] value = dic[maidData.setting_name];

			switch (mode)
			{
				case FaceParameters.ECopyPasteSection.Eye:
					if (!hClipboard.CheckClipboardFlg(FaceParameters.ECopyPasteSection.Eye)) break;

					for (int i = 0; i < pnFaceIndexEyes.Length; ++i)
					{
						phStandardFaceParamSliders[pnFaceIndexEyes[i]].Object.value = hClipboard.pdFaceParamEyes[i];
					}

					for (int i = 0; i < pnExFaceIndexEyes.Length; ++i)
					{
						if (pnExFaceIndexEyes[i] >= 0)
							value[pnExFaceIndexEyes[i]] = hClipboard.pdExFaceParamEyes[i];
					}
					break;
				case FaceParameters.ECopyPasteSection.Brow:
					if (!hClipboard.CheckClipboardFlg(FaceParameters.ECopyPasteSection.Brow)) break;
					for (int i = 0; i < pnFaceIndexBrows.Length; ++i)
					{
						phStandardFaceParamSliders[pnFaceIndexBrows[i]].Object.value = hClipboard.pdFaceParamBrows[i];
					}

					for (int i = 0; i < pnExFaceIndexBrows.Length; ++i)
					{
						if (pnExFaceIndexBrows[i] >= 0)
							value[pnExFaceIndexBrows[i]] = hClipboard.pdExFaceParamBrows[i];
					}
					break;
				case FaceParameters.ECopyPasteSection.Mouth:
					if (!hClipboard.CheckClipboardFlg(FaceParameters.ECopyPasteSection.Mouth)) break;
					for (int i = 0; i < pnFaceIndexMouths.Length; ++i)
					{
						phStandardFaceParamSliders[pnFaceIndexMouths[i]].Object.value = hClipboard.pdFaceParamMouths[i];
					}

					for (int i = 0; i < pnExFaceIndexMouths.Length; ++i)
					{
						if (pnExFaceIndexMouths[i] >= 0)
							value[pnExFaceIndexMouths[i]] = hClipboard.pdExFaceParamMouths[i];
					}
					break;
				case FaceParameters.ECopyPasteSection.Additional:
					if (!hClipboard.CheckClipboardFlg(FaceParameters.ECopyPasteSection.Additional)) break;
					for (int i = 0; i < phPrimaryAdditionalFaceEffectChecks.Length; ++i)
						phPrimaryAdditionalFaceEffectChecks[i].check = hClipboard.pflgPrimaryAdditionalFaceState[i];

					// Check states are set first, then handlers run: OneOfTriplet_WFCheckBox picks
					// the box passed for 0-2 and 4-6, while 3 and 7 onward are passed one at a
					// time.
					hFaceWindow.OnClickCheckBoxAddOption(OneOfTriplet_WFCheckBox(0, phPrimaryAdditionalFaceEffectChecks));
					hFaceWindow.OnClickCheckBoxAddOption(phPrimaryAdditionalFaceEffectChecks[3]);
					hFaceWindow.OnClickCheckBoxAddOption(OneOfTriplet_WFCheckBox(4, phPrimaryAdditionalFaceEffectChecks));
					for (int i = 7; i < phPrimaryAdditionalFaceEffectChecks.Length; ++i)
						hFaceWindow.OnClickCheckBoxAddOption(phPrimaryAdditionalFaceEffectChecks[i]);

					for (int i = 0; i < phSecondaryAdditionalFaceEffectChecks.Length; ++i)
						phSecondaryAdditionalFaceEffectChecks[i].check = hClipboard.pflgSecondaryAdditionalFaceState[i];

					for (int i = 0; i < phSecondaryAdditionalFaceEffectChecks.Length; ++i)
					{
						hFaceWindow.OnClickCheckBox(phSecondaryAdditionalFaceEffectChecks[i]);
					}

					SetEyeHighlightState(hMaid, hClipboard.flgRemoveHighlight);
                    hHeadLockManagerRef.SetCancelMabatakiState(hMaid, hClipboard.hHeadLockState.flgCancelMabataki);

					hFaceWindow.SliderFaceToX.SliderAndInput[0].Object.value = hClipboard.pdTertiaryAdditionalParams[0];
					hFaceWindow.SliderFaceToY.SliderAndInput[0].Object.value = hClipboard.pdTertiaryAdditionalParams[1];

					break;
				case FaceParameters.ECopyPasteSection.FaceSlideX:
					if (hClipboard.CheckClipboardFlg(FaceParameters.ECopyPasteSection.FaceSlideX))
					{
						hFaceWindow.SliderFaceToX.SliderAndInput[0].Object.value = hClipboard.pdTertiaryAdditionalParams[0];
					}
					break;
				case FaceParameters.ECopyPasteSection.FaceSlideY:
					if (hClipboard.CheckClipboardFlg(FaceParameters.ECopyPasteSection.FaceSlideY))
					{
						hFaceWindow.SliderFaceToY.SliderAndInput[0].Object.value = hClipboard.pdTertiaryAdditionalParams[1];
					}
					break;

				// Each mod key is found by name with Array.IndexOf, and keys this maid lacks or
				// could not resolve are skipped.
				case FaceParameters.ECopyPasteSection.Mod:
					{
						foreach (KeyValuePair<string, float> kv in hClipboard.hDicModParameters)
						{
							int index = Array.IndexOf(ppszModExtraParameters, kv.Key);
							if (index >= 0 && pnModExtraIndexs[index] >= 0)
							{
								value[pnModExtraIndexs[index]] = kv.Value;
							}
						}
					}
					break;
			}
		}

		/// <summary>
		/// Needs at least nStartIndex + 3 boxes. With start 4 and boxes 4-6 at F, T, T it returns
		/// box 5; with all three unchecked it returns box 4.
		/// </summary>
		protected WFCheckBox OneOfTriplet_WFCheckBox(int nStartIndex, WFCheckBox[] phChecks)
		{
			// 3つのうち最初にチェックされているもの、無ければ先頭
			WFCheckBox phResult = phChecks[nStartIndex];
			for (int i = 0; i < 3; ++i)
				if (phChecks[i + nStartIndex].check)
				{
					phResult = phChecks[i + nStartIndex];
					break;
				}

			return phResult;
		}

		/// <summary>
		/// Snapshots everything this panel controls into a new FaceParameters and returns null when
		/// the maid's active blend set is missing; unresolved extended slots keep FaceParameters'
		/// defaults.
		/// </summary>
		public FaceParameters MakeCurrentFaceParameters(Maid hMaid)
		{
			FaceParameters hResult = new FaceParameters();
			
			Dictionary<string, string> data = hFaceWindow.GetMaidStoreData(hMaid);
			PhotoFaceData maidData = PhotoFaceData.Get(long.Parse(data["id"]));
			TMorph hMorph = hMaid.body0.Face.morph;
			Dictionary<string, float[]> dic = hMorph.dicBlendSet;
			if (!dic.ContainsKey(maidData.setting_name)) return null;
			float[] value = dic[maidData.setting_name];

			for (int i = 0; i < pnFaceIndexEyes.Length; ++i) hResult.pdFaceParamEyes[i] = phStandardFaceParamSliders[pnFaceIndexEyes[i]].Object.value;		
			for (int i = 0; i < pnExFaceIndexEyes.Length; ++i)
			{
				if (pnExFaceIndexEyes[i] >= 0)
					hResult.pdExFaceParamEyes[i] = value[pnExFaceIndexEyes[i]];
			}


			for (int i = 0; i < pnFaceIndexBrows.Length; ++i) hResult.pdFaceParamBrows[i] = phStandardFaceParamSliders[pnFaceIndexBrows[i]].Object.value;
			for (int i = 0; i < pnExFaceIndexBrows.Length; ++i)
			{
				if (pnExFaceIndexBrows[i] >= 0)
					hResult.pdExFaceParamBrows[i] = value[pnExFaceIndexBrows[i]];
			}


			for (int i = 0; i < pnFaceIndexMouths.Length; ++i) hResult.pdFaceParamMouths[i] = phStandardFaceParamSliders[pnFaceIndexMouths[i]].Object.value;
			for (int i = 0; i < pnExFaceIndexMouths.Length; ++i)
			{
				if (pnExFaceIndexMouths[i] >= 0)
					hResult.pdExFaceParamMouths[i] = value[pnExFaceIndexMouths[i]];
			}


			for (int i = 0; i < phPrimaryAdditionalFaceEffectChecks.Length; ++i) hResult.pflgPrimaryAdditionalFaceState[i] = phPrimaryAdditionalFaceEffectChecks[i].check;
			for (int i = 0; i < phSecondaryAdditionalFaceEffectChecks.Length; ++i) hResult.pflgSecondaryAdditionalFaceState[i] = phSecondaryAdditionalFaceEffectChecks[i].check;

			hResult.pdTertiaryAdditionalParams[0] = hFaceWindow.SliderFaceToX.SliderAndInput[0].Object.value;
			hResult.pdTertiaryAdditionalParams[1] = hFaceWindow.SliderFaceToY.SliderAndInput[0].Object.value;

			// Saved highlight menu names are included so a loaded snapshot can put back the
			// original menus.
			hResult.flgRemoveHighlight = false;
			if (hDicHighlightState.ContainsKey(hMaid.status.guid))
			{
				hResult.flgRemoveHighlight = hDicHighlightState[hMaid.status.guid].flgRemove;
				hResult.pszLeftHighlightMenu = hDicHighlightState[hMaid.status.guid].LeftMenu;
				hResult.pszRightHighlightMenu = hDicHighlightState[hMaid.status.guid].RightMenu;
			}

			// mod
			hResult.hDicModParameters = new Dictionary<string, float>();
			for (int i = 0; i < pnModExtraIndexs.Length; ++i)
			{
				if (pnModExtraIndexs[i] >= 0)
				{
					string key = this.ppszModExtraParameters[i];
					float val = value[pnModExtraIndexs[i]];
					hResult.hDicModParameters.Add(key, val);
				}
			}

			// ExtraHeadControlMode
			HeadLockManager.HeadLockState hState = hHeadLockManagerRef.GetHeadLockState(hMaid);

			// The result always gets a head-lock state; when the maid has one, its current head
			// and eye local rotations are first written into the live state, then copied with
			// TransferFrom.
			hResult.hHeadLockState = new HeadLockManager.HeadLockState();

			if (hState != null)
			{
				hState.hCurrentHeadLocalRotation = hMaid.body0.trsHead.localRotation;
				hState.hCurrentEyeLLocalRotation = hMaid.body0.trsEyeL.localRotation;
				hState.hCurrentEyeRLocalRotation = hMaid.body0.trsEyeR.localRotation;
				hResult.hHeadLockState.TransferFrom(hState);
			}

			return hResult;
		}

		/// <summary>
		/// Serializes a snapshot to bytes and hands it to the file manager with the category and
		/// name from the text fields.
		/// </summary>
		public void SaveFaceConfigFile(Maid hMaid)
		{
			FaceParameters hParams = MakeCurrentFaceParameters(hMaid);
			byte[] bytes = hParams.GetBinary();

			hFaceFileManager.SaveFaceConfigFile(hMaid, bytes, pszConfigCategoryName, pszConfigFileName);
		}

		/// <summary>
		/// Applies a whole file: standard sliders, extended and mod blend values, all checkboxes
		/// through their handlers, face direction, highlight state, and head-lock values when the
		/// maid already has a head-lock state.
		/// </summary>
		protected void AttachSelectedFaceConfigFile(Maid hMaid, FaceParameters hParams)
		{
			Dictionary<string, string> data = hFaceWindow.GetMaidStoreData(hMaid);
			PhotoFaceData maidData = PhotoFaceData.Get(long.Parse(data["id"]));
			TMorph hMorph = hMaid.body0.Face.morph;
			Dictionary<string, float[]> dic = hMorph.dicBlendSet;
			if (!dic.ContainsKey(maidData.setting_name)) return;
			float[] value = dic[maidData.setting_name];

			UpdateMaidMasterParameters(hMaid); // これだけは実行しないと過去のINDEXを踏む可能性がある

			int i;

			for (i = 0; i < pnFaceIndexEyes.Length; ++i)
			{
				phStandardFaceParamSliders[pnFaceIndexEyes[i]].Object.value = hParams.pdFaceParamEyes[i];
			}

			for (i = 0; i < pnExFaceIndexEyes.Length; ++i)
			{
				if (pnExFaceIndexEyes[i] >= 0)
					value[pnExFaceIndexEyes[i]] = hParams.pdExFaceParamEyes[i];
			}

			for (i = 0; i < pnFaceIndexBrows.Length; ++i)
			{
				phStandardFaceParamSliders[pnFaceIndexBrows[i]].Object.value = hParams.pdFaceParamBrows[i];
			}

			for (i = 0; i < pnExFaceIndexBrows.Length; ++i)
			{
				if (pnExFaceIndexBrows[i] >= 0)
					value[pnExFaceIndexBrows[i]] = hParams.pdExFaceParamBrows[i];
			}

			for (i = 0; i < pnFaceIndexMouths.Length; ++i)
			{
				phStandardFaceParamSliders[pnFaceIndexMouths[i]].Object.value = hParams.pdFaceParamMouths[i];
			}

			for (i = 0; i < pnExFaceIndexMouths.Length; ++i)
			{
				if (pnExFaceIndexMouths[i] >= 0)
					value[pnExFaceIndexMouths[i]] = hParams.pdExFaceParamMouths[i];
			}

			for (i = 0; i < phPrimaryAdditionalFaceEffectChecks.Length; ++i)
				phPrimaryAdditionalFaceEffectChecks[i].check = hParams.pflgPrimaryAdditionalFaceState[i];

			hFaceWindow.OnClickCheckBoxAddOption(OneOfTriplet_WFCheckBox(0, phPrimaryAdditionalFaceEffectChecks));
			hFaceWindow.OnClickCheckBoxAddOption(phPrimaryAdditionalFaceEffectChecks[3]);
			hFaceWindow.OnClickCheckBoxAddOption(OneOfTriplet_WFCheckBox(4, phPrimaryAdditionalFaceEffectChecks));

			for (i = 7; i < phPrimaryAdditionalFaceEffectChecks.Length; ++i)
				hFaceWindow.OnClickCheckBoxAddOption(phPrimaryAdditionalFaceEffectChecks[i]);

			for (i = 0; i < phSecondaryAdditionalFaceEffectChecks.Length; ++i)
				phSecondaryAdditionalFaceEffectChecks[i].check = hParams.pflgSecondaryAdditionalFaceState[i];

			for (i = 0; i < phSecondaryAdditionalFaceEffectChecks.Length; ++i)
			{
				hFaceWindow.OnClickCheckBox(phSecondaryAdditionalFaceEffectChecks[i]);
			}

			hFaceWindow.SliderFaceToX.SliderAndInput[0].Object.value = hParams.pdTertiaryAdditionalParams[0];
			hFaceWindow.SliderFaceToY.SliderAndInput[0].Object.value = hParams.pdTertiaryAdditionalParams[1];

			SetEyeHighlightState(hMaid, hParams.flgRemoveHighlight);

			// mod
			foreach (KeyValuePair<string, float> kv in hParams.hDicModParameters)
			{
				// Mod values are matched by key name, so entries for keys this maid lacks are
				// ignored.
				int index = Array.IndexOf(ppszModExtraParameters, kv.Key);
				if (index >= 0 && pnModExtraIndexs[index] >= 0)
				{
					value[pnModExtraIndexs[index]] = kv.Value;
				}
			}

			// ExtraHeadControlMode
			HeadLockManager.HeadLockState hState = hHeadLockManagerRef.GetHeadLockState(hMaid);
			if (hState != null)
			{
				hState.TransferFrom(hParams.hHeadLockState);
				hHeadLockManagerRef.UpdateHeadLockParameters(hMaid, hState);
			}
		}

		/// <summary>
		/// Scene loading runs in two phases. LoadLate only registers the saved highlight record;
		/// LoadFinishing resolves indices, then writes extended and mod blend values and the
		/// head-lock state. Standard sliders and checkboxes are not set here.
		/// </summary>
		protected void AttachLoadFaceConfig(Maid hMaid, FaceParameters hParams, ELoadPhase flgLoadPhase)
		{
			switch (flgLoadPhase)
			{
				case ELoadPhase.LoadLate:
					{
						HighlightState hHighLight = new HighlightState(hParams.flgRemoveHighlight, hParams.pszLeftHighlightMenu, hParams.pszRightHighlightMenu);
						hHighLight.hRefMaid = hMaid;
						// Add throws if this GUID already has a highlight record.
						hDicHighlightState.Add(hMaid.status.guid, hHighLight);
                        break;
					}
				case ELoadPhase.LoadFinishing:

				{
					UpdateMaidMasterParameters(hMaid); // これだけは実行しないと過去のINDEXを踏む可能性がある

					Dictionary<string, string> data = hFaceWindow.GetMaidStoreData(hMaid);
					PhotoFaceData maidData = PhotoFaceData.Get(long.Parse(data["id"]));
					TMorph hMorph = hMaid.body0.Face.morph;
					Dictionary<string, float[]> dic = hMorph.dicBlendSet;
					if (!dic.ContainsKey(maidData.setting_name)) return;
					float[] value = dic[maidData.setting_name];

					int i;

					for (i = 0; i < pnExFaceIndexEyes.Length; ++i)
					{
						if (pnExFaceIndexEyes[i] >= 0)
							value[pnExFaceIndexEyes[i]] = hParams.pdExFaceParamEyes[i];
					}


					for (i = 0; i < pnExFaceIndexBrows.Length; ++i)
					{
						if (pnExFaceIndexBrows[i] >= 0)
							value[pnExFaceIndexBrows[i]] = hParams.pdExFaceParamBrows[i];
					}

					for (i = 0; i < pnExFaceIndexMouths.Length; ++i)
					{
						if (pnExFaceIndexMouths[i] >= 0)
							value[pnExFaceIndexMouths[i]] = hParams.pdExFaceParamMouths[i];
					}

					// mod
					foreach (KeyValuePair<string, float> kv in hParams.hDicModParameters)
					{
						int index = Array.IndexOf(ppszModExtraParameters, kv.Key);
						if (index >= 0 && pnModExtraIndexs[index] >= 0)
						{
							value[pnModExtraIndexs[index]] = kv.Value;
						}
					}

					// ExtraHeadControlMode
					HeadLockManager.HeadLockState hState = hHeadLockManagerRef.GetHeadLockState(hMaid);
					// A maid without head-lock data gets a new state filled from the file and
					// registered with ForceAddHeadLockData; either way UpdateHeadLockParameters
					// applies it.
					if (hState == null)
					{
						hState = new HeadLockManager.HeadLockState();
						hState.TransferFrom(hParams.hHeadLockState);
						hHeadLockManagerRef.ForceAddHeadLockData(hMaid, hState);
					}
					else
					{
						hState.TransferFrom(hParams.hHeadLockState);
					}

					hHeadLockManagerRef.UpdateHeadLockParameters(hMaid, hState);
				}

					break;
			}

		}

		/// <summary>
		/// False when the maid has no highlight record.
		/// </summary>
		public bool GetCurrentRemoveHighlightState(Maid hMaid)
		{
			bool flgResult = false;
			if (hDicHighlightState.ContainsKey(hMaid.status.guid))
				flgResult = hDicHighlightState[hMaid.status.guid].flgRemove;

			return flgResult;
		}

		/// <summary>
		/// Puts the saved highlight menus back on the maid without changing flgRemove and remembers
		/// its GUID, so UpdateRollbackEyeHighlightState can hide them again later; no prop rebuild
		/// is started here.
		/// </summary>
		public void TemporaryRollbackEyeHighlight(Maid hMaid)
		{
			pszEditingMaidGUID = string.Empty;
			if (hDicHighlightState.ContainsKey(hMaid.status.guid))
			{
				pszEditingMaidGUID = hMaid.status.guid;
				HighlightState hState = hDicHighlightState[hMaid.status.guid];
				if (hState.LeftMenu != null && hState.LeftMenu != string.Empty)
				{
					hMaid.SetProp(MPN.eye_hi, hState.LeftMenu, hState.LeftHash, false, false);
				}
				if (hState.RightMenu != null && hState.RightMenu != string.Empty)
				{
					hMaid.SetProp(MPN.eye_hi_r, hState.RightMenu, hState.RightHash, false, false);
				}
			}
		}
		/// <summary>
		/// Second half of that pair: if the remembered record is still marked removed, the maid's
		/// current highlight files become the new backups, both sides go back to the hide menu and
		/// props are rebuilt. It reaches the maid through hRefMaid, set by ChangeEyeHighlightState
		/// or LoadLate.
		/// </summary>
		public void UpdateRollbackEyeHighlightState()
		{
			if (pszEditingMaidGUID != null && pszEditingMaidGUID != string.Empty)
			{
				if (hDicHighlightState.ContainsKey(pszEditingMaidGUID))
				{
					HighlightState hState = hDicHighlightState[pszEditingMaidGUID];
					if (hState.flgRemove)
					{
						// 編集中にメイドを削除するシチュエーションは少なかろうた
						Maid hMaid = hState.hRefMaid;
						hState.LeftMenu = hMaid.GetProp(MPN.eye_hi).strFileName;
						hState.RightMenu = hMaid.GetProp(MPN.eye_hi_r).strFileName;
						if (hState.LeftMenu != null && hState.LeftMenu != string.Empty)
						{
							hMaid.SetProp(MPN.eye_hi, pszNonHighlightMenu, pszNonHighlightMenu.ToLower().GetHashCode(), false, false);
						}
						if (hState.RightMenu != null && hState.RightMenu != string.Empty)
						{
							hMaid.SetProp(MPN.eye_hi_r, pszNonHighlightMenu, pszNonHighlightMenu.ToLower().GetHashCode(), false, false);
						}

						hState.flgRemove = true;

						hMaid.AllProcPropSeqStart();
					}
				}

			}
		}

		/// <summary>
		/// Creates an empty record if needed, then toggles only when the stored flag differs from
		/// the requested one, so a second call with the same value has no further effect.
		/// </summary>
		public void SetEyeHighlightState(Maid hMaid, bool remove)
		{
			bool flgRemoved = false;
			if (hDicHighlightState.ContainsKey(hMaid.status.guid))
			{
				flgRemoved = hDicHighlightState[hMaid.status.guid].flgRemove;
			}
			else
			{
				hDicHighlightState.Add(hMaid.status.guid, new HighlightState());
			}

			if (flgRemoved != remove) ChangeEyeHighlightState(hMaid);
		}

		/// <summary>
		/// Flips highlight removal for one maid. Restoring sets each saved menu back with its hash
		/// and empties the slot; removing saves the current file names and sets both props to
		/// pszNonHighlightMenu. Props are rebuilt with AllProcPropSeqStart only if some prop was
		/// set.
		/// </summary>
		public void ChangeEyeHighlightState(Maid hMaid)
		{
			bool flgRemoved = false;
			if (hDicHighlightState.ContainsKey(hMaid.status.guid))
			{
				flgRemoved = hDicHighlightState[hMaid.status.guid].flgRemove;
			}
			else
			{
				hDicHighlightState.Add(hMaid.status.guid, new HighlightState());
			}

			bool flgFlushProp = false;
			HighlightState hState = hDicHighlightState[hMaid.status.guid];
			hState.hRefMaid = hMaid;

			if (flgRemoved)
			{
				if (hState.LeftMenu != null && hState.LeftMenu != string.Empty)
				{
					hMaid.SetProp(MPN.eye_hi, hState.LeftMenu, hState.LeftHash, false, false);
					hState.LeftMenu = string.Empty;
					flgFlushProp = true;
				}
				if (hState.RightMenu != null && hState.RightMenu != string.Empty)
				{
					hMaid.SetProp(MPN.eye_hi_r, hState.RightMenu, hState.RightHash, false, false);
					hState.RightMenu = string.Empty;
					flgFlushProp = true;
				}

				hState.flgRemove = false;
			}
			else
			{
				MaidProp hLeftProp = hMaid.GetProp(MPN.eye_hi);
				MaidProp hRightProp = hMaid.GetProp(MPN.eye_hi_r);

				// A side with no current file is left alone and its slot keeps its old value, yet
				// flgRemove still becomes true.
				if (hLeftProp != null && hLeftProp.strFileName != string.Empty)
				{
					hState.LeftMenu = hLeftProp.strFileName;
					hMaid.SetProp(MPN.eye_hi, pszNonHighlightMenu, pszNonHighlightMenu.ToLower().GetHashCode(), false, false);
					flgFlushProp = true;
				}

				if (hRightProp != null && hRightProp.strFileName != string.Empty)
				{
					hState.RightMenu = hRightProp.strFileName;
					hMaid.SetProp(MPN.eye_hi_r, pszNonHighlightMenu, pszNonHighlightMenu.ToLower().GetHashCode(), false, false);
					flgFlushProp = true;
				}
				hState.flgRemove = true;
			}

			if (flgFlushProp)
				hMaid.AllProcPropSeqStart();
		}

		/// <summary>
		/// Restores highlights on every maid still marked removed, looking each up by GUID, then
		/// starts a fresh dictionary so no record survives.
		/// </summary>
		public void RollbackEyeHighlight()
		{
			CharacterMgr hCharaMgr = GameMain.Instance.CharacterMgr;

			foreach(var kv in hDicHighlightState)
			{
				if(kv.Value.flgRemove)
				{
					Maid maid = hCharaMgr.GetMaid(kv.Key);
					this.ChangeEyeHighlightState(maid);
				}
			}

			hDicHighlightState = new Dictionary<string, HighlightState>();
		}

		// セーブ用
		public XElement MakeWriteXML()
		{
			// Writes one Maid element per non-null maid with a 1-based Index that counts only
			// those maids, the trimmed last name plus first name, the GUID and the face snapshot
			// as compressed Base64.
			XElement root = new XElement("StudioExFaceManager");
			root.Add(new XElement("PluginVersion", "StudioEx Face Manager Ver 1.3.1.0"));

			int i;
			int nVariationMaid = 0;
			CharacterMgr hCharaMgr = GameMain.Instance.CharacterMgr;
			for (i = 0; i < hCharaMgr.GetMaidCount(); ++i)
			{
				Maid hMaid = hCharaMgr.GetMaid(i);
				if (hMaid != null)
				{
					// Resolving per maid moves the cached GUID each time; ClearMaidUpdateCheckFlg
					// below forces the next draw to resolve again for the selected maid.
					UpdateMaidMasterParameters(hMaid);
					FaceParameters hParams = MakeCurrentFaceParameters(hMaid);

					XElement hElement = new XElement("Maid");
					hElement.Add(new XElement("Index", ++nVariationMaid));
					hElement.Add(new XElement("Name", hMaid.status.lastName.Trim() + hMaid.status.firstName.Trim()));
					hElement.Add(new XElement("GUID", hMaid.status.guid));
					hElement.Add(new XElement("Face", hParams.GetCompressedBase64()));
					root.Add(hElement);
				}
			}

			ClearMaidUpdateCheckFlg();
			return root;
		}

		// 通常ロード用
		public void AttachReadXML(XElement[] phElements, ELoadPhase flgLoadPhase)
		{
			// メイド名かGUIDで登録
			Dictionary<string, MaidToken> hDicMaidToken = new Dictionary<string, MaidToken>();

			// Only phElements[0] is read. Scene maids are keyed by GUID, and a duplicate GUID
			// makes Add throw; saved entries whose GUID is present go to that maid for this phase,
			// and the rest wait in a queue in file order.
			CharacterMgr hCharaMgr = GameMain.Instance.CharacterMgr;
			for (int i = 0; i < hCharaMgr.GetMaidCount(); ++i)
			{
				Maid hMaid = hCharaMgr.GetMaid(i);
				if (hMaid != null)
				{
					MaidToken t = new MaidToken(i, hMaid);
					hDicMaidToken.Add(hMaid.status.guid, t);
				}
			}

			// 現在のロードリスト ... セーブデータに新規データのみ存在する場合
			Queue<FaceParameters> hQueFaceParameter = new Queue<FaceParameters>();

			// 登録済みの項目は直接反映 　なかった場合はキューに入れる
			IEnumerable<XElement> r1 = phElements[0].Elements("Maid");
			foreach (XElement hElement in r1)
			{
				string pszCompressedBase64 = (string)hElement.Element("Face");
				FaceParameters hParams = new FaceParameters();
				hParams.SetCompressedBase64(pszCompressedBase64);

				string strGUID = (string)hElement.Element("GUID");
				if (hDicMaidToken.ContainsKey(strGUID))
				{
					Maid hMaid = hDicMaidToken[strGUID].hMaid;
					AttachLoadFaceConfig(hMaid, hParams, flgLoadPhase);
					hDicMaidToken[strGUID].flgReady = false;
				}
				else
				{
					hQueFaceParameter.Enqueue(hParams);
				}
			}

			// 反映できなかったメイドに、キューの中身を反映
			foreach (KeyValuePair<string, MaidToken> hPair in hDicMaidToken)
			{
				// Unmatched scene maids take queued entries in dictionary order until the queue is
				// empty. With saved A, B, X and scene A, C, A gets its own data, C gets B's, and X
				// is dropped.
				if (hPair.Value.flgReady && hQueFaceParameter.Count > 0)
				{
					FaceParameters hParams = hQueFaceParameter.Dequeue();
					AttachLoadFaceConfig(hPair.Value.hMaid, hParams, flgLoadPhase);
				}
			}
		}

		// 拡張ロード用
		public void AttachReadXMLEx(XElement[] phElements)
		{
			// Highlight records are reset because each LoadLate pass below adds one per maid.
			hDicHighlightState = new Dictionary<string, FaceManager.HighlightState>();

			// Saved entries are keyed by GUID; a repeated GUID makes Add throw.
			hDicMasterLoadMaidList = new Dictionary<string, MaidTokenEx>();

			// 登録済みのゲームメイド
			IEnumerable<XElement> r1 = phElements[0].Elements("Maid");
			foreach (XElement hElement in r1)
			{
				MaidTokenEx hCurrentToken = new MaidTokenEx(hElement);
				hDicMasterLoadMaidList.Add(hCurrentToken.pszMaidGUID, hCurrentToken);
			}

			CharacterMgr hCharaMgr = GameMain.Instance.CharacterMgr;
			for (int i = 0; i < hCharaMgr.GetMaidCount(); ++i)
			{
				Maid hMaid = hCharaMgr.GetMaid(i);
				if (hMaid != null)
				{
					// A maid whose GUID is saved gets that entry only while it is unused; a maid
					// without a match takes the first unused entry in dictionary order. Both load
					// phases run back to back, and the entry is then marked used.
					if (hDicMasterLoadMaidList.ContainsKey(hMaid.status.guid))
					{
						MaidTokenEx hToken = hDicMasterLoadMaidList[hMaid.status.guid];
						if (hToken.flgReady)
						{
							AttachLoadFaceConfig(hMaid, hToken.GetFaceParameters(), FaceManager.ELoadPhase.LoadLate);
							AttachLoadFaceConfig(hMaid, hToken.GetFaceParameters(), FaceManager.ELoadPhase.LoadFinishing);
							hToken.flgReady = false;
						}
					}
					else
					{
						MaidTokenEx hToken = null;
						foreach (MaidTokenEx hRefToken in hDicMasterLoadMaidList.Values.ToArray())
						{
							if (hRefToken.flgReady)
							{
								hToken = hRefToken;
								break;
							}
						}

						if (hToken != null)
						{
							// ハイライト右・左再生ロード
							AttachLoadFaceConfig(hMaid, hToken.GetFaceParameters(), FaceManager.ELoadPhase.LoadLate);
							AttachLoadFaceConfig(hMaid, hToken.GetFaceParameters(), FaceManager.ELoadPhase.LoadFinishing);
							hToken.flgReady = false;
						}
					}
				}
			}
		}


		/// <summary>
		/// Side on which the load panel sits, set by the arrow buttons in DrawUILoadPanel.
		/// </summary>
		public enum ELoadPanelPosition
		{
			Left = 0x00,
			Right = 0x01,
		}

		/// <summary>
		/// Phases of AttachLoadFaceConfig: LoadLate registers highlight data, LoadFinishing applies
		/// blend and head-lock values.
		/// </summary>
		public enum ELoadPhase
		{
			LoadLate = 0x00,
			LoadFinishing = 0x01,
		}
	}

}
