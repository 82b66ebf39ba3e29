/*
 * Holds the settings for the plugin's panel: a fixed window ID and title, a rectangle of fixed
 * width, and GUIStyles built from the built-in "box", "button" and "label" styles. The position is
 * restored from a saved "x,y" string in GetInitWndRect and written back out by GetCurrentPanelPos.
 * The height comes from GetPanelHeight, which currently returns the base height.
 */
using System;
using UnityEngine;

namespace COM3D2.StudioExFaceManager.Plugin
{
    public class PluginManager
    {
        #region  StaticReadOnly
        protected const int nPanelID = 906;
        protected const int nPanelWidth = 400;
        protected const int nPanelBaseHeight = 80;
        protected const int nMinimumSliderUnitHeight = 42;
        #endregion

        #region PublicProperty
        // ウィンドウのID
        public int PanelID { get { return nPanelID; } private set { } }
        // ウィンドウのタイトル
        public string PanelTitle { get { return pszPanelTitle; } private set { } }
        // ウィンドウの座標
        public Rect RectPanel { get { return hRectPanel; } set { hRectPanel = value; } }
        #endregion
        /// <summary>
        /// Public field behind RectPanel; UpdateCurrentWndSize keeps its position but resets its
        /// size.
        /// </summary>
        public Rect hRectPanel;

        #region PrivateAttribute
        // パネルのタイトル
        protected readonly string pszPanelTitle = "StudioEx Face Manager Plugin";
        // パネルの表示フラグ
        protected bool flgShowWnd;
        protected bool flgOldShowWnd;

        // UIのセクション設定
        public readonly string[] ppszSectionNames = { "目設定", "眉設定", "口設定", "表情追加", "ファイル" };
        protected bool[] pflgShowSection;

        // UI配置用アトリビュート
        public int nWndBaseFontSize = 14;
        public int nLabelFontSize = 14;
        public int nEditorFontSize = 12;

        // GUIStyle
        public GUIStyle hStyleWindow;
        public GUIStyle hStyleStdButton;
        public GUIStyle hStyleLeftLabel;
        public GUIStyle hStyleRightLabel;
        #endregion

        #region StartUp
        public PluginManager()
        {
            InitGUIStyles();
            // An empty string has no comma, so the default spot is used: x = Screen.width − 410, y
            // = 20.
            hRectPanel = GetInitWndRect(string.Empty);
        }

        protected int GetPanelHeight()
        {
            int result = nPanelBaseHeight;

            return result;
        }

        public Rect UpdateCurrentWndSize()
        {
            hRectPanel = new Rect(hRectPanel.x, hRectPanel.y, nPanelWidth, GetPanelHeight());

            return hRectPanel;
        }

        public void SetInitWndPos(string pszWndPos)
        {
            hRectPanel = GetInitWndRect(pszWndPos);
        }

        public string GetCurrentPanelPos()
        {
            string result;

            // The "G9" format round-trips a float, so GetInitWndRect reads back the same position.
            result = hRectPanel.x.ToString("G9") + "," + hRectPanel.y.ToString("G9");

            return result;
        }

        protected Rect GetInitWndRect(string pszInitWndPos)
        {
            int nHeight = GetPanelHeight();
            float fPosX = Screen.width - nPanelWidth - 10;
            float fPosY = 20;
            // Only the first two comma-separated fields are used; any extra fields are ignored.
            string[] pszPos = pszInitWndPos.Trim().Split(new char[] { ',' });
            if (pszPos.Length >= 2)
            {
                float fPos1, fPos2;
                bool flgXPos = float.TryParse(pszPos[0].Trim(), out fPos1);
                bool flgYPos = float.TryParse(pszPos[1].Trim(), out fPos2);

                if (flgXPos && flgYPos)
                {
                    // The saved position is accepted only if the rounded panel fits inside the
                    // screen. Example: with a width of 1920 and x = 1600.4, 1600 + 400 = 2000 is
                    // not below 1920, so both coordinates fall back to the default.
                    flgXPos = ((int)(fPos1 + 0.5) + nPanelWidth) < Screen.width;
                    flgYPos = ((int)(fPos2 + 0.5) + nHeight) < Screen.height;

                    if (flgXPos)
                    {
                        if (flgYPos)
                        {
                            fPosX = fPos1;
                            fPosY = fPos2;
                        }
                    }
                }
            }

            Rect result = new Rect(fPosX, fPosY, nPanelWidth, nHeight);

            return result;
        }

        /// <summary>
        /// Font sizes are read from the fields when the styles are built; changing those fields
        /// later does not update the styles.
        /// </summary>
        protected void InitGUIStyles()
        {
            hStyleWindow = new GUIStyle("box");
            hStyleWindow.fontSize = nWndBaseFontSize;
            hStyleWindow.alignment = TextAnchor.UpperCenter;

            hStyleStdButton = new GUIStyle("button");
            hStyleStdButton.fontSize = nEditorFontSize;
            hStyleStdButton.alignment = TextAnchor.MiddleCenter;

            hStyleLeftLabel = new GUIStyle("label");
            hStyleLeftLabel.fontSize = nLabelFontSize;
            hStyleLeftLabel.alignment = TextAnchor.MiddleLeft;

            hStyleRightLabel = new GUIStyle("label");
            hStyleRightLabel.fontSize = nLabelFontSize;
            hStyleRightLabel.alignment = TextAnchor.MiddleRight;
        }
        #endregion
    }
}
