/*
 * Runs the plugin only while the game is in the photo-mode scene, where it shows a face-editing
 * window and drives the selected maids' eyes each frame. OnChangedSceneLevel loads the XML config
 * and starts the maid, face and head-lock managers on entering that scene, and writes the config
 * back on leaving it. Update toggles the window from a configured key or the gear button,
 * LateUpdate applies blink stopping, eye-lock modes and eye scale to every maid, and OnGUI draws
 * up to three stacked windows. StudioEx calls the OnStudioExCall methods by message to trade
 * per-scene XML keyed by the plugin Name and to hide the window during screenshot mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

using UnityEngine;
using UnityEngine.SceneManagement;

using UnityInjector;
using UnityInjector.Attributes;

namespace COM3D2.StudioExFaceManager.Plugin
{
    /// <summary>
    /// PluginFilter limits loading to the named game executable; the name and version attributes
    /// are read by the UnityInjector loader.
    /// </summary>
    [PluginFilter("COM3D2x64"),
    PluginName("COM3D2.StudioExFaceManager.Plugin"),
    PluginVersion("1.4.0.0")]
    public class StudioExFaceManager : PluginBase
    {
        protected readonly string pszPluginName = "StudioExFaceManager";

        //スタジオモードへ入ったかどうかを判定するフラグ
        public bool flgOnStateStudioMode;

        //一つ前のフレームのフラグ
        public bool flgOldStateStudioMode;

        //Windowの表示・非表示フラグ
        public bool flgShowWnd;

        //Windowの表示・非表示ロックフラグ（キー押しっぱなし対応）
        public bool flgShowWndLock;

        //Screenshotモードによって隠す前のフラグ
        public bool flgOldShowWnd;

        //プラグインGUIの制御を行うクラス
        public PluginManager hPluginManager;

        //Maidの選択を取り扱うクラス
        public static MaidSelector hMaidSelector;

        //表情を制御するクラス
        public static FaceManager hFaceManager;

        //視線・瞳を制御するクラス
        public HeadLockManager hHeadLockManager;

        //前回選択したメイド
        protected Maid hMaidPrevSelected;

        //プラグインのConfig
        public StudioExFaceManagerConfig hPluginConfig;

        //ギアの管理クラス
        public GearManager hGearMenuManager;

        //StudioExで、本プラグインが有効かどうかのFlg
        protected bool flgActiveStudioEx;

        //StudioExのプラグイン管理クラス
        public PluginBase hPluginStudioExCoPluginManager;


        /////////////////////////////////////////////////////
        ///基本　Unity関数
        public void Awake()
        {
            // Keeping the object alive across scene loads preserves the flags and managers between
            // scenes; the sceneLoaded subscription is the only path by which OnChangedSceneLevel
            // is reached.
            GameObject.DontDestroyOnLoad(this);
            SceneManager.sceneLoaded += OnChangedSceneLevel;

            flgShowWnd = false;
            flgOnStateStudioMode = false;

            hMaidPrevSelected = null;

        }
        //初期化
        public void Start()
        {
            // The managers are built here, and OnChangedSceneLevel dereferences hGearMenuManager,
            // hPluginManager and the other managers, so they must exist before a scene event
            // reaches it.
            hPluginConfig = new StudioExFaceManagerConfig();
            hPluginManager = new PluginManager();

            // hMaidSelector and hFaceManager are static, so they are shared through the class
            // rather than the instance, and each Start replaces them.
            hMaidSelector = new MaidSelector();
            hFaceManager = new FaceManager();
            hHeadLockManager = new HeadLockManager();


            //GearMenuの準備
            hGearMenuManager = new GearManager();
        }

        //シーン遷移時の初期化処理
        public void OnChangedSceneLevel(Scene scene, LoadSceneMode SceneMode)
        {
            //Title画面に戻ったら　ギアメニュー登録
            if (scene.name == "SceneTitle")
            {
                // Registration repeats on every return to the title scene, with ClickGearButton as
                // the button callback.
                hGearMenuManager.RegistGearMenu(this, ClickGearButton);
            }



            //遷移前
            flgOldStateStudioMode = flgOnStateStudioMode;

            //遷移後
            flgOnStateStudioMode = (scene.name == "ScenePhotoMode");


            //スタジオモードへ変更された
            if (flgOnStateStudioMode == true)
            {
                //Configデータ読み込み
                hPluginConfig = StudioExFaceManagerConfig.LoadXML(string.Empty);

                //ウィンドウの場所調整
                hPluginManager.SetInitWndPos(hPluginConfig.pszPanelPosition);

                // The window reopens in whatever visible state was saved when the studio was last
                // left or the window was last hidden.
                flgShowWnd = hPluginConfig.flgShowOnStartup;

                // The config stores the load panel side as a bool; true maps to Left and false to
                // Right, the inverse of the save below.
                hFaceManager.LoadPanelPosition = (hPluginConfig.flgLoadPanelOnLeft == true) ? FaceManager.ELoadPanelPosition.Left : FaceManager.ELoadPanelPosition.Right;

                // The selector, face manager and head-lock manager are started before the
                // head-lock manager is attached to the face manager, so the face manager receives
                // an already-started instance.
                hMaidSelector.Startup();

                //表情ウィンドウの初期化
                hFaceManager.Startup();

                hHeadLockManager.Startup();
                hFaceManager.InitAttachHeadLockManager(hHeadLockManager);

                // Each change to the selector's maid list is forwarded to the head-lock manager so
                // its per-maid dictionary follows the maids in the scene.
                hMaidSelector.FuncSyncMaidList += hHeadLockManager.SyncHeadLockDataDictionary;

                //ゲームメニューの色替え
                hGearMenuManager.SetGearFrameColor(flgShowWnd);
            }
            //スタジオモードから離れた
            else if (flgOldStateStudioMode == true && flgOnStateStudioMode == false)
            {
                //データ保存
                hPluginConfig.flgShowOnStartup = flgShowWnd;
                // Mirrors the load above: Left is saved as true and anything else as false.
                hPluginConfig.flgLoadPanelOnLeft = hFaceManager.LoadPanelPosition == FaceManager.ELoadPanelPosition.Left;

                //スタジオモードから離れたら強制的に非表示にする
                flgShowWnd = false;

                //ゲームメニューの色替え
                hGearMenuManager.SetGearFrameColor(false);


                // The current panel position is captured before writing, so the next entry into
                // the studio places the window where it was left.
                hPluginConfig.pszPanelPosition = hPluginManager.GetCurrentPanelPos();

                hPluginConfig.WriteXML();
            }
        }

        //ギアメニューが押された
        public void ClickGearButton(GameObject goButton)
        {
            //スタジオモードでのみ処理する
            if (flgOnStateStudioMode == true)
            {
                //表示・非表示を反転
                flgShowWnd = !flgShowWnd;

                //ゲームメニューの色替え
                hGearMenuManager.SetGearFrameColor(flgShowWnd);


                //表示非表示処理
                if (flgShowWnd == false)
                {
                    // Hiding the window saves visibility, panel side and position at once; the
                    // same four steps also run in Update and in the close button of DrawUI.
                    hPluginConfig.flgShowOnStartup = false;

                    hPluginConfig.flgLoadPanelOnLeft = hFaceManager.LoadPanelPosition == FaceManager.ELoadPanelPosition.Left;

                    hPluginConfig.pszPanelPosition = hPluginManager.GetCurrentPanelPos();
                    hPluginConfig.WriteXML();
                }
            }
        }

        ///////////////////////////////////
        //毎フレーム更新
        public void Update()
        {
            //スタジオモードで処理
            if (flgOnStateStudioMode == true)
            {

                //表示非表示 キー検知
                if (hPluginConfig.hKeyShowWindow.CheckKeyDown() == true)
                {
                    // flgShowWndLock makes a held key toggle only once. It is set after the first
                    // toggle and cleared on the first frame CheckKeyDown returns false, so a key
                    // held for 30 frames flips visibility a single time.
                    if (flgShowWndLock == false)
                    {
                        //表示・非表示を反転
                        flgShowWnd = !flgShowWnd;


                        //ゲームメニューの色替え
                        hGearMenuManager.SetGearFrameColor(flgShowWnd);



                        //表示非表示処理
                        if (flgShowWnd == false)
                        {
                            hPluginConfig.flgShowOnStartup = false;

                            hPluginConfig.flgLoadPanelOnLeft = hFaceManager.LoadPanelPosition == FaceManager.ELoadPanelPosition.Left;

                            hPluginConfig.pszPanelPosition = hPluginManager.GetCurrentPanelPos();
                            hPluginConfig.WriteXML();
                        }


                        // Set after the toggle so the following frames of the same press are
                        // ignored.
                        flgShowWndLock = true;
                    }
                }
                else
                {
                    // Releasing the key re-arms the toggle for the next press.
                    flgShowWndLock = false;
                }
            }
        }

        //まばたき・視線・目のスケール処理
        public void LateUpdate()
        {
            //スタジオモードの時のみ稼働
            if (flgOnStateStudioMode == false)
            {
                // Outside photo mode no maid is touched, so blink and eye rotations stay under
                // game control.
                return;
            }

            //現在選択中のMaidモデル取得
            Maid hMaidCurrentSelected = hMaidSelector.GetCurrentSelectedMaid();
            // When the selection changes, the gizmo of the previously selected maid is hidden; the
            // null check skips this the first time a maid is selected.
            if (hMaidCurrentSelected != hMaidPrevSelected)
            {
                if (hMaidPrevSelected != null)
                {
                    hHeadLockManager.HideGizmo(hMaidPrevSelected);
                }

                hMaidPrevSelected = hMaidCurrentSelected;
            }


            //コンテナ取得
            MaidSelector.MaidToken[] objStatus = hMaidSelector.MaidsOnStudio;
            
            foreach (MaidSelector.MaidToken elem in objStatus)
            {
                // Null or busy maids are skipped for this frame and handled again once they are
                // free.
                if (elem.hMaid == null || elem.hMaid.IsBusy == true)
                {
                    continue;
                }

                HeadLockManager.HeadLockState hState = hHeadLockManager.GetHeadLockState(elem.hMaid);
                // Maids that have no head-lock state get no blink, eye-lock or eye-scale changes.
                if (hState == null)
                {
                    continue;
                }
                
                
                //まばたき停止
                if (hState.flgCancelMabataki == true
                    && elem.hMaid.MabatakiUpdateStop == false
                    && elem.hMaid.body0.Face.morph.EyeMabataki == 0.0f)
                {
                    // Blinking is frozen only on a frame where EyeMabataki reads exactly 0, so the
                    // stop waits for such a frame instead of freezing mid-blink.
                    elem.hMaid.MabatakiUpdateStop = true;
                }
                
                //まばたき復活
                if (hState.flgCancelMabataki == false
                    && elem.hMaid.MabatakiUpdateStop == true)
                {
                    // Clearing the flag hands blinking back to the game on the next frame.
                    elem.hMaid.MabatakiUpdateStop = false;
                }


                //視線制御

                if (hState.flgEnableLock == true)
                {
                    //端にジズモが行ってしまった場合には 目を大きくする
                    if (elem.hMaid == hMaidCurrentSelected)
                    {
                        // Gizmo recovery runs only for the currently selected maid, and other
                        // locked maids skip it.
                        hHeadLockManager.ContinuouslyGizmoRecovering(elem.hMaid, hState);
                    }


                    // quaResult is only written and read by the Synchronized and Inverse cases.
                    Quaternion quaResult = new Quaternion();

                    switch (hState.flgEyeLockMode)
                    {
                        // Independent leaves both eye rotations exactly as the game set them.
                        case HeadLockManager.EEyeLockMode.Independent:
                            break;
                        case HeadLockManager.EEyeLockMode.Automatic:
                            {

                                //UpVectorの算出　平均して平滑化
                                Vector3 vecLinking = elem.hMaid.body0.trsLookTarget.position - elem.hMaid.body0.trsHead.position;
                                // Rotating by the inverse head rotation expresses the
                                // head-to-target vector in the head's local frame, so the angles
                                // derived from it do not depend on head pose.
                                vecLinking = Quaternion.Inverse(elem.hMaid.body0.trsHead.rotation) * vecLinking;

                                Quaternion quaTemp = new Quaternion();
                                quaTemp.SetFromToRotation(Vector3.up, vecLinking);
                                Vector3 vecEulerAngle = quaTemp.eulerAngles;

                                // eulerAngles returns values in [0, 360); subtracting 360 from
                                // anything at or above 180 gives a signed angle, so 350 becomes
                                // -10 and 10 stays 10.
                                if (vecEulerAngle.x >= 180.0f)
                                {
                                    vecEulerAngle.x -= 360.0f;
                                }

                                if (vecEulerAngle.z >= 180.0f)
                                {
                                    vecEulerAngle.z -= 360.0f;
                                }


                                Vector3 vecVectorZ = Vector3.Normalize(elem.hMaid.body0.trsLookTarget.position - elem.hMaid.body0.trsEyeL.position);


                                quaTemp.SetLookRotation(vecVectorZ, Vector3.up);

                                quaTemp *= Quaternion.Euler(0.0f, 90.0f, 0.0f);



                                if (elem.hMaid.body0.boEyeToCam == true && elem.hMaid.body0.boChkEye == true)
                                {
                                    // Averaging with the stored angle smooths the motion: a stored
                                    // x of 10 and a new x of 20 give 15, and the next frame at 20
                                    // gives 17.5.
                                    hState.hEyeEulerAngle = (hState.hEyeEulerAngle + vecEulerAngle) / 2.0f;
                                }
                                //クオータニオンの正面の二重判定　LookTargetがないときのチラつきを防止する
                                else
                                {
                                    // Without a valid look target the stored angles decay by 5
                                    // percent per frame toward zero, for example 10, 9.5, 9.025,
                                    // which eases the eyes back to centre instead of snapping.
                                    hState.hEyeEulerAngle *= 0.95f;
                                }

                                //目の計算　瞳を個別で動かさないときは同じ動作
                                elem.hMaid.body0.trsEyeL.localRotation = elem.hMaid.body0.quaDefEyeL * Quaternion.Euler(0.0f, (-hState.hEyeEulerAngle.x * 0.2f) + elem.hMaid.body0.m_editYorime, -hState.hEyeEulerAngle.z * 0.1f);
                                // The left eye uses the negated angles and the right eye the
                                // positive ones; x is scaled by 0.2 into yaw and z by 0.1 into
                                // roll, and m_editYorime is added to both yaws. With x = 10, the
                                // left yaw is -2 plus m_editYorime and the right yaw is 2 plus it.
                                elem.hMaid.body0.trsEyeR.localRotation = elem.hMaid.body0.quaDefEyeR * Quaternion.Euler(0.0f, (hState.hEyeEulerAngle.x * 0.2f) + elem.hMaid.body0.m_editYorime, hState.hEyeEulerAngle.z * 0.1f);

                                break;
                            }
                        case HeadLockManager.EEyeLockMode.Fixed:
                            // Fixed rewrites both eyes to their stored initial local rotations
                            // every frame, overriding whatever the game set.
                            elem.hMaid.body0.trsEyeL.localRotation = hState.hInitEyeLLocalRotation.Regular;
                            elem.hMaid.body0.trsEyeR.localRotation = hState.hInitEyeRLocalRotation.Regular;
                            break;
                        case HeadLockManager.EEyeLockMode.Synchronized:
                            // The left eye's offset from its initial rotation is applied inverted
                            // to the right eye's initial rotation.
                            quaResult = hState.hInitEyeLLocalRotation.Inverse * elem.hMaid.body0.trsEyeL.localRotation;
                            elem.hMaid.body0.trsEyeR.localRotation = hState.hInitEyeRLocalRotation.Regular * Quaternion.Inverse(quaResult);
                            break;
                        case HeadLockManager.EEyeLockMode.Inverse:
                            // This case applies the same left-eye offset to the right eye without
                            // inverting it.
                            quaResult = hState.hInitEyeLLocalRotation.Inverse * elem.hMaid.body0.trsEyeL.localRotation;
                            elem.hMaid.body0.trsEyeR.localRotation = hState.hInitEyeRLocalRotation.Regular * quaResult;
                            break;
                    }
                }



                //目のスケール
                float dScaleYZ = 1.0f;
                // Only the Y and Z scales are set, and X stays at 1.
                if (elem.hMaid.body0.trsEyeR != null)
                {
                    dScaleYZ = hState.dScaleEyeR;
                    elem.hMaid.body0.trsEyeR.localScale = new Vector3(1.0f, dScaleYZ, dScaleYZ);
                }
                if (elem.hMaid.body0.trsEyeL != null)
                {
                    // When flgSyncEyeScale is set, the left eye takes the right eye's scale, so a
                    // single value controls both eyes.
                    dScaleYZ = (hState.flgSyncEyeScale == true) ? hState.dScaleEyeR : hState.dScaleEyeL;
                    elem.hMaid.body0.trsEyeL.localScale = new Vector3(1.0f, dScaleYZ, dScaleYZ);
                }
            }
        }



        //メインの描画処理
        public void OnGUI()
        {
            // Nothing is drawn while the window is hidden, and CorrectCurrentData runs only while
            // it is shown.
            if (flgShowWnd == true)
            {


                //ウィンドウの位置を設定　ＧＵＩの引数をcurrentにすると、大きさが自動更新される
                Rect rtWindow = hPluginManager.UpdateCurrentWndSize();
                GUI.WindowFunction funcDrawUI = DrawUI;
                // The returned rect is stored back into RectPanel, so a drag this frame becomes
                // the position used next frame.
                hPluginManager.RectPanel = GUI.Window(hPluginManager.PanelID, rtWindow, funcDrawUI, hPluginManager.PanelTitle, hPluginManager.hStyleWindow);




                //Maidの状態修正　ごるごる検索しているので無駄が多い
                hMaidSelector.CorrectCurrentData();


                //選択中Maid取得
                Maid hMaidCurrentSelected = hMaidSelector.GetCurrentSelectedMaid();


                //-- Window2の作成処理

                if (hFaceManager.ActiveFaceGroup != FaceManager.EFaceSettingMode.none)
                {

                    //-- 高さの計算
                    int heightSpace = 5;


                    {
                        // The detail height depends on the selected maid, which may be null when
                        // none is selected.
                        int height = hFaceManager.GetAdditionalPanelHeight(hMaidCurrentSelected);

                        //Windowの作成
                        GUI.WindowFunction funcDrawUIDetail = DrawUIDetail;
                        // The detail window sits under the main window with a 5 pixel gap and the
                        // same width.
                        Rect rtWindow2 = new Rect(rtWindow.x, rtWindow.y + heightSpace + rtWindow.height, rtWindow.width, height);

                        // IDs PanelID+1 and PanelID+2 keep the extra windows apart from the main
                        // one. The result goes only into a local, so the detail window is
                        // recomputed from the main window each frame.
                        rtWindow2 = GUI.Window(hPluginManager.PanelID + 1, rtWindow2, funcDrawUIDetail, string.Empty, hPluginManager.hStyleWindow);
                    }

                    // The file list appears only in File mode, with the panel enabled and a maid
                    // selected.
                    if (hFaceManager.ShowLoadPanel == true && hFaceManager.ActiveFaceGroup == FaceManager.EFaceSettingMode.File && hMaidCurrentSelected != null)
                    {
                        int nWndWidth = (int)rtWindow.width;
                        // The list is twice the stacked height: main 100 plus gap 5 plus detail
                        // 200 gives 305, doubled to 610.
                        int nWndHeight = (int)rtWindow.height + heightSpace + hFaceManager.GetAdditionalPanelHeight(hMaidCurrentSelected);
                        nWndHeight *= 2;

                        // On the left it starts one gap plus one width before the main window (x -
                        // 5 - width); on the right it starts one gap after its right edge (x +
                        // width + 5).
                        int nWndXPos = (int)rtWindow.x + ((hFaceManager.LoadPanelPosition == FaceManager.ELoadPanelPosition.Left) ? -heightSpace - nWndWidth : heightSpace + (int)rtWindow.width);
                        int nWndYPos = (int)rtWindow.y;

                        GUI.WindowFunction funcDrawUILoadPanel = DrawUILoadPanel;
                        Rect rtWindow3 = new Rect(nWndXPos, nWndYPos, nWndWidth, nWndHeight);
                        rtWindow3 = GUI.Window(hPluginManager.PanelID + 2, rtWindow3, funcDrawUILoadPanel, "表情設定ファイル一覧", hPluginManager.hStyleWindow);

                    }
                }
            }
        }

        ///////////////////////////////////
        //ウィンドウの中身
        public void DrawUI(int id)
        {
            ////////////////////////
            // 各行左側共通パーツ

            //-- 最初の行に置くパーツ
            {
                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();

                //閉じるボタン
                if (GUILayout.Button("×", hPluginManager.hStyleStdButton, GUILayout.Width(20.0f)) == true)
                {
                    // Closing follows the same steps as hiding by key or gear: recolour the gear
                    // frame and save the config immediately.
                    flgShowWnd = false;

                    hGearMenuManager.SetGearFrameColor(flgShowWnd);

                    //設定保存
                    hPluginConfig.flgShowOnStartup = false;

                    hPluginConfig.flgLoadPanelOnLeft = hFaceManager.LoadPanelPosition == FaceManager.ELoadPanelPosition.Left;

                    hPluginConfig.pszPanelPosition = hPluginManager.GetCurrentPanelPos();
                    hPluginConfig.WriteXML();
                }

                GUILayout.EndHorizontal();
            }


            //-- 次の行に置くパーツ
            {

                GUILayout.BeginHorizontal();

                //Maid＜ボタン
                if (GUILayout.Button("◀", hPluginManager.hStyleStdButton, GUILayout.Width(30.0f)) == true)
                {
                    // Maid stepping is delegated to the selector, and the label below shows
                    // whichever maid it now holds.
                    hMaidSelector.SelectPrevMaid();
                }

                //Maid＞ボタン
                if (GUILayout.Button("▶", hPluginManager.hStyleStdButton, GUILayout.Width(30.0f)) == true)
                {
                    hMaidSelector.SelectNextMaid();
                }

                //選択中のMaidの名前
                GUILayout.Label(hMaidSelector.CurrentMaidName, hPluginManager.hStyleLeftLabel, GUILayout.MaxHeight(18.0f));

                GUILayout.EndHorizontal();

            }


            //// 表情

            //内容非表示ボタン
            {
                GUILayout.BeginHorizontal();
                
                if (GUILayout.Button("×", hPluginManager.hStyleStdButton, GUILayout.Width(20.0f)) == true)
                {
                    // Setting none makes OnGUI skip both the detail window and the file list.
                    hFaceManager.ActiveFaceGroup = FaceManager.EFaceSettingMode.none;
                }
                
                GUILayout.FlexibleSpace();

                //目
                if(GUILayout.Button("目設定", hPluginManager.hStyleStdButton, GUILayout.Width(56.0f)) == true)
                {
                    // Each mode button only sets ActiveFaceGroup; the chosen group is drawn in the
                    // detail window by FaceManager.DrawSliders.
                    hFaceManager.ActiveFaceGroup = FaceManager.EFaceSettingMode.Eye;
                }

                //眉
                if(GUILayout.Button("眉設定", hPluginManager.hStyleStdButton, GUILayout.Width(56.0f)) == true)
                {
                    hFaceManager.ActiveFaceGroup = FaceManager.EFaceSettingMode.Brow;
                }

                //口
                if (GUILayout.Button("口設定", hPluginManager.hStyleStdButton, GUILayout.Width(56.0f)) == true)
                {
                    hFaceManager.ActiveFaceGroup = FaceManager.EFaceSettingMode.Mouth;
                }

                //効果
                if (GUILayout.Button("効果", hPluginManager.hStyleStdButton, GUILayout.Width(56.0f)) == true)
                {
                    hFaceManager.ActiveFaceGroup = FaceManager.EFaceSettingMode.Additional;
                }

                //Mod
                if(GUILayout.Button("Mod", hPluginManager.hStyleStdButton, GUILayout.Width(56.0f)) == true)
                {
                    hFaceManager.ActiveFaceGroup = FaceManager.EFaceSettingMode.Mod;
                }

                //ファイル
                if(GUILayout.Button("ファイル", hPluginManager.hStyleStdButton, GUILayout.Width(60.0f)) == true)
                {
                    hFaceManager.ActiveFaceGroup = FaceManager.EFaceSettingMode.File;
                }

                GUILayout.EndHorizontal();
            }




            //Windowのドラッグ可能領域
            GUI.DragWindow();


        }

        /// <summary>
        /// The detail window body is drawn entirely by FaceManager for the currently selected maid,
        /// which may be null.
        /// </summary>
        public void DrawUIDetail(int id)
        {
            hFaceManager.DrawSliders(hMaidSelector.GetCurrentSelectedMaid());
        }

        /// <summary>
        /// The file list window body is drawn by FaceManager for the selected maid; OnGUI opens
        /// this window only when a maid is selected.
        /// </summary>
        public void DrawUILoadPanel(int id)
        {
            hFaceManager.DrawUILoadPanel(hMaidSelector.GetCurrentSelectedMaid());
        }

        ////////////////////////////////////////////////////
        /// StudioExから呼び出されるコールバック関数


        //初期化コールバック
        public void OnStudioExNotifyInitStart(PluginBase sender)
        {
            // The sender is kept because the save and leave callbacks send their XML back through
            // it, so they depend on this callback having run first.
            hPluginStudioExCoPluginManager = sender;

            //プラグインを登録
            hPluginStudioExCoPluginManager.SendMessage("OnStudioExCallRegistPlugin", Name);
        }

        //データ書き込み
        public void OnStudioExCallSave(Dictionary<string, XElement[]> hConfig)
        {
            //書き込みデータ作成
            XElement hWritingData = hFaceManager.MakeWriteXML();

            //プラグイン名とペアにし、書き込み
            KeyValuePair<string, XElement[]> cnfWriting = new KeyValuePair<string, XElement[]>(Name, new XElement[] { hWritingData });
            // The XML goes back as a single-element array paired with this plugin's Name, the same
            // key the load callbacks look up.
            hPluginStudioExCoPluginManager.SendMessage("OnStudioExCallWriteXML", cnfWriting);
        }

        //データ読み込み
        public void OnStudioExCallLoadFinishing(Dictionary<string, XElement[]> hConfig)
        {
            //該当のプラグイン名を調べ、データを読み込む
            XElement[] hWrittenData = hConfig.ContainsKey(Name) ? hConfig[Name] : null;

            // A null array means the loaded data had no entry under this plugin's Name.
            if (hWrittenData != null)
            {
                // Full loads use AttachReadXMLEx, while stage switches use AttachReadXML with the
                // LoadFinishing phase.
                hFaceManager.AttachReadXMLEx(hWrittenData);
            }
            else
            {
                // A missing entry is only logged, and the update check flags are still cleared
                // afterwards.
                UnityEngine.Debug.Log("[StuidoEx Face Manager]: 拡張データを取得できませんでした。");
            }

            //更新チェックを削除
            hFaceManager.ClearMaidUpdateCheckFlg();
        }

        //スタジオモードから抜ける時の処理
        //ステージ切替時の処理
        public void OnStudioExCallLeave(Dictionary<string, XElement[]> hConfig)
        {
            //データ更新
            XElement hWritingData = hFaceManager.MakeWriteXML();

            //プラグイン名とペアにし、書き込み
            KeyValuePair<string, XElement[]> cnfWriting = new KeyValuePair<string, XElement[]>(Name, new XElement[] { hWritingData });
            hPluginStudioExCoPluginManager.SendMessage("OnStudioExCallWriteXML", cnfWriting);


            //更新チェックを削除
            hFaceManager.ClearMaidUpdateCheckFlg();


            // Leaving turns edit mode on, and OnStudioExCallEnter turns it off again.
            hFaceManager.OnEnableEditMode = true;

            //HeadLock関係のデータを全て削除する
            //これによって、おかしくなったデータが残るのを防ぐ
            hHeadLockManager.StopHeadLockData();

            // The eye highlight is rolled back only when a maid is selected.
            Maid hMaidCurrent = hMaidSelector.GetCurrentSelectedMaid();
            if (hMaidCurrent != null)
            {
                hFaceManager.TemporaryRollbackEyeHighlight(hMaidCurrent);
            }
        }


        //スタジオモードに入る時の処理
        public void OnStudioExCallEnter(Dictionary<string, XElement[]> hConfig)
        {
            // The highlight rollback state is refreshed before edit mode is turned off.
            hFaceManager.UpdateRollbackEyeHighlightState();

            hFaceManager.OnEnableEditMode = false;
        }

        //ステージ切替時の処理
        public void OnStudioExCallEnterFinishing(Dictionary<string, XElement[]> hConfig)
        {
            //該当のプラグイン名を調べ、データを読み込む
            XElement[] hWrittenData = hConfig.ContainsKey(Name) ? hConfig[Name] : null;

            if (hWrittenData != null)
            {
                // Unlike the full load, a missing entry here is skipped silently.
                hFaceManager.AttachReadXML(hWrittenData, FaceManager.ELoadPhase.LoadFinishing);
            }
        }

        //スタジオ終了
        public void OnStudioExCallFinish(Dictionary<string, XElement[]> hConfig)
        {
            // Ending the studio restores the eye highlight through FaceManager.
            hFaceManager.RollbackEyeHighlight();
        }


        //SSモードへ移行時の呼び出し関数
        public void OnStudioExCallStartSS(int mode)
        {
            // The visibility before screenshot mode is stored so that OnStudioExCallFinishSS can
            // restore it; the mode argument is not used.
            flgOldShowWnd = flgShowWnd;
            flgShowWnd = false;
        }

        //SSモードを出る時の呼び出し関数
        public void OnStudioExCallFinishSS(int mode)
        {
            // Restores whatever visibility was last stored by OnStudioExCallStartSS, which is
            // false if that call never happened.
            flgShowWnd = flgOldShowWnd;
        }
    }


}
