/*
 * Defines the settings tree that XmlSerializer maps to the config file, plus helpers that turn
 * settings into GDI+ objects. LoadXML reads Config/PresetLabeler.xml next to the running assembly.
 * When that file is absent, LoadXML writes the SetDefault values there and returns them; when
 * reading fails, it logs and returns the constructor defaults. Each class sets its defaults in an
 * Init method called from its parameterless constructor, so a scalar element missing from the file
 * keeps its Init value. The section, panel, font and colour classes expose Create methods or a
 * property that the drawing code calls for Bitmaps, Brushes, Fonts and Colors.
 */
using System;
using System.Text;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

using System.Drawing;

namespace COM3D2.PresetLabeler.Managed
{
    // 拡張プラグインの設定ファイル（ルートノード）
    [XmlRoot( "PresetLabelerConfig" )]
    public class PresetLablerConfig
    {
        // プラグインの設定
        [XmlElement( "Plugin" )]
        public PluginConfig hPlugin;

        /// <summary>
        /// Only element 0 of this array is read by the drawing code, and both Init and SetDefault
        /// create exactly one rule here.
        /// </summary>
        [XmlArray( "GeneralRule" )]
        [XmlArrayItem( "Rule" )]
        public Rule[] phGeneralRules;

        /// <summary>
        /// Tried in array order against each preset name; the first rule whose keywords all match
        /// is the one used.
        /// </summary>
        [XmlArray( "CustomRules" )]
        [XmlArrayItem( "Rule" )]
        public Rule[] phCustomRules;

        // この設定ファイルの説明
        [XmlElement( "ExplanatolyNote" )]
        public ExplanatolyNote hExplanatoly;

        /// <summary>
        /// XmlSerializer also calls this constructor, so Init's values are the base that every
        /// loaded file is layered over.
        /// </summary>
        public PresetLablerConfig() { this.Init(); }

        // 要素の初期化を行う
        public void Init()
        {
            this.hPlugin = new PluginConfig();

            this.phGeneralRules = new Rule[ 1 ];
            this.phGeneralRules[ 0 ] = new Rule();

            // The lone placeholder custom rule carries placeholder keyword text, so it matches
            // only a preset name that contains that text.
            this.phCustomRules = new Rule[ 1 ];
            this.phCustomRules[ 0 ] = new Rule();

            this.hExplanatoly = new ExplanatolyNote();
        }

        // 設定の書き込みに失敗した際のデフォルト設定を行う
        public void SetDefault()
        {
            // 日付フォーマット拡張
            this.hPlugin.hDateFormat.flgEnableDateFormat = true;


            // 常時適用されるデフォルトのセクション描画ルールを適用する
            this.phGeneralRules[ 0 ].flgEnable = true;
            // SetDefault runs only when the file is missing. It fills the general rule with three
            // sections reading tags 1, 2 and 3: a 16-pixel band on top, an 11-pixel band at the
            // bottom, and an 11-pixel band directly under the top one.
            this.phGeneralRules[ 0 ].pszName = "共通ルール";
            this.phGeneralRules[ 0 ].ppszKeywords[ 0 ] = " ";
            // Replacing the array discards Init's placeholder section, so all three entries must
            // be created below before the array is used.
            this.phGeneralRules[ 0 ].phDrawElements = new DrawElements[ 3 ];

            // タイプタグの表示位置
            this.phGeneralRules[ 0 ].hTypeElement.flgEnable = true;
            // These are applied as the localPosition and localScale of each thumbnail's TypeIcon
            // child.
            this.phGeneralRules[ 0 ].hTypeElement.hPosition = new Vector3D( 49.5f, -83.0f, 0.0f );
            this.phGeneralRules[ 0 ].hTypeElement.hScale = new Vector3D( 0.6f, 0.6f, 1.0f );

            // 表示項目１
            this.phGeneralRules[ 0 ].phDrawElements[ 0 ] = new DrawElements();
            this.phGeneralRules[ 0 ].phDrawElements[ 0 ].pszSectionName = "Top-#1 名前";
            this.phGeneralRules[ 0 ].phDrawElements[ 0 ].flgEnabled = true;
            this.phGeneralRules[ 0 ].phDrawElements[ 0 ].flgStackSide = EDrawElementPosition.Top;
            // Tag index 1 is the second underscore-separated part of the preset file name.
            this.phGeneralRules[ 0 ].phDrawElements[ 0 ].nRefIndex = 1;

            // テキスト描画フォント装飾
            this.phGeneralRules[ 0 ].phDrawElements[ 0 ].hTextPosition.dXOffset = 0.0f;
            this.phGeneralRules[ 0 ].phDrawElements[ 0 ].hTextPosition.dYOffset = -1.5f;
            this.phGeneralRules[ 0 ].phDrawElements[ 0 ].hFont.pszFamilyName = "メイリオ";
            this.phGeneralRules[ 0 ].phDrawElements[ 0 ].hFont.dFontSize = 14.2f;
            this.phGeneralRules[ 0 ].phDrawElements[ 0 ].hFont.flgEnableBold = false;
            this.phGeneralRules[ 0 ].phDrawElements[ 0 ].hFont.flgEnableItalic = false;
            // Color4D takes alpha first, so this is opaque white; the panel colour below is black
            // at about half opacity (0x7f of 0xff).
            this.phGeneralRules[ 0 ].phDrawElements[ 0 ].hFont.hFontColor = new Color4D( 0xff, 0xff, 0xff, 0xff );

            // バックパネル塗り潰し
            this.phGeneralRules[ 0 ].phDrawElements[ 0 ].hBackPanel.nBackHeight = 16;
            this.phGeneralRules[ 0 ].phDrawElements[ 0 ].hBackPanel.hBackColor = new Color4D( 0x7f, 0x00, 0x00, 0x00 );


            // 表示項目２
            this.phGeneralRules[ 0 ].phDrawElements[ 1 ] = new DrawElements();
            this.phGeneralRules[ 0 ].phDrawElements[ 1 ].pszSectionName = "Bot-#1 日付";
            this.phGeneralRules[ 0 ].phDrawElements[ 1 ].flgEnabled = true;
            this.phGeneralRules[ 0 ].phDrawElements[ 1 ].flgStackSide = EDrawElementPosition.Bot;
            // With date formatting active, a 14-digit tag in this bottom band is reformatted
            // before it is drawn.
            this.phGeneralRules[ 0 ].phDrawElements[ 1 ].nRefIndex = 2;

            // テキスト描画フォント装飾
            this.phGeneralRules[ 0 ].phDrawElements[ 1 ].hTextPosition.dXOffset = 0.0f;
            this.phGeneralRules[ 0 ].phDrawElements[ 1 ].hTextPosition.dYOffset = -1.5f;
            this.phGeneralRules[ 0 ].phDrawElements[ 1 ].hFont.pszFamilyName = "メイリオ";
            this.phGeneralRules[ 0 ].phDrawElements[ 1 ].hFont.dFontSize = 12;
            this.phGeneralRules[ 0 ].phDrawElements[ 1 ].hFont.flgEnableBold = false;
            this.phGeneralRules[ 0 ].phDrawElements[ 1 ].hFont.flgEnableItalic = false;
            this.phGeneralRules[ 0 ].phDrawElements[ 1 ].hFont.hFontColor = new Color4D( 0xff, 0xe0, 0xe0, 0xe0 ); 
            // バックパネル塗り潰し
            this.phGeneralRules[ 0 ].phDrawElements[ 1 ].hBackPanel.nBackHeight = 11;
            this.phGeneralRules[ 0 ].phDrawElements[ 1 ].hBackPanel.hBackColor = new Color4D( 0xa5, 0x00, 0x00, 0x00 );


            // 表示項目３
            this.phGeneralRules[ 0 ].phDrawElements[ 2 ] = new DrawElements();
            this.phGeneralRules[ 0 ].phDrawElements[ 2 ].pszSectionName = "Top-#2 拡張情報";
            this.phGeneralRules[ 0 ].phDrawElements[ 2 ].flgEnabled = true;
            this.phGeneralRules[ 0 ].phDrawElements[ 2 ].flgStackSide = EDrawElementPosition.Top;
            // Because Top bands are placed in array order, this one is stacked directly beneath
            // the first section's band.
            this.phGeneralRules[ 0 ].phDrawElements[ 2 ].nRefIndex = 3;

            // テキスト描画フォント装飾
            this.phGeneralRules[ 0 ].phDrawElements[ 2 ].hTextPosition.dXOffset = 0.0f;
            this.phGeneralRules[ 0 ].phDrawElements[ 2 ].hTextPosition.dYOffset = -1.5f;
            this.phGeneralRules[ 0 ].phDrawElements[ 2 ].hFont.pszFamilyName = "メイリオ";
            this.phGeneralRules[ 0 ].phDrawElements[ 2 ].hFont.dFontSize = 12;
            this.phGeneralRules[ 0 ].phDrawElements[ 2 ].hFont.flgEnableBold = false;
            this.phGeneralRules[ 0 ].phDrawElements[ 2 ].hFont.flgEnableItalic = false;
            this.phGeneralRules[ 0 ].phDrawElements[ 2 ].hFont.hFontColor = new Color4D( 0xff, 0xc2, 0xc2, 0xc2 );
            
            // バックパネル塗り潰し
            this.phGeneralRules[ 0 ].phDrawElements[ 2 ].hBackPanel.nBackHeight = 11;
            this.phGeneralRules[ 0 ].phDrawElements[ 2 ].hBackPanel.hBackColor = new Color4D( 0x7f, 0x00, 0x00, 0x00 );
        }

        // xmlファイルからプラグイン設定をロードする
        public static PresetLablerConfig LoadXML( string debugpath )
        {
            // With an empty debugpath, the target is the assembly's folder plus
            // Config/PresetLabeler.xml; any other value replaces that whole path.
            string pluginDirName = "Config";
        	string configFileName = "PresetLabeler.xml";

            // 実行Assemblyのパス
            string plugininmodules = Assembly.GetExecutingAssembly().Location;
            string rootdir = System.IO.Path.GetDirectoryName( plugininmodules );

            // 実行ファイルディレクトリ + Config + configfilename、デバッグ用のパスが指定された場合はそちらを読み込む
            string targetpath = System.IO.Path.Combine( rootdir, pluginDirName, configFileName );
            if ( debugpath != string.Empty ) { targetpath = debugpath; }

            // コンフィグインスタンスを生成する
            PresetLablerConfig inst = new PresetLablerConfig();

            // 入力ストリームエンコードの文字コード
            Encoding utf8EncodingNoBOM = new System.Text.UTF8Encoding( false );

            // 存在するかどうかを確認する
            bool fileExistsFlags = System.IO.File.Exists( targetpath );
            // A missing file is created from the SetDefault settings. Those in-memory settings are
            // returned without reading the file back, and a write failure only logs, so the
            // defaults still apply for this call.
            if ( fileExistsFlags == false )
            {
                // ファイルを作成してデフォルト値を出力する
                try
                {
                    inst.SetDefault();

                    string pszParentPath = System.IO.Path.GetDirectoryName( targetpath );
                    System.IO.Directory.CreateDirectory( pszParentPath );
                    inst.WriteXML( targetpath, utf8EncodingNoBOM );
                }
                catch ( Exception ex )
                {
                    string output = string.Format( "[PresetLabelerPlugin]: 設定条件ファイルの出力に失敗しました\n" + ex.ToString() );
                    System.Console.WriteLine( output );
                }
            }

            // ファイルを読み込む
            if ( fileExistsFlags == true )
            {
                // On any open or parse failure inst stays as the constructor built it, so the
                // caller gets Init values rather than SetDefault values. The general rule then
                // holds one inactive section with nRefIndex -1 and draws no text.
                try
                {
                    XmlSerializer pSerializer = new XmlSerializer( typeof( PresetLablerConfig ) );
                    // The using block closes the stream even when Deserialize throws.
                    using ( System.IO.FileStream fs = new System.IO.FileStream( targetpath, System.IO.FileMode.Open ) )
                    {
                        inst = (PresetLablerConfig) pSerializer.Deserialize( fs );
                    }
                }
                catch ( Exception ex )
                {
                    string output = string.Format( "[PresetLabelerPlugin]: 設定条件ファイルの読込に失敗しました\n" + ex.ToString() );
                    System.Console.WriteLine( output );
                }
            }

            return inst;
        }

        // xml形式でファイルに書き出す
        protected void WriteXML( string path, Encoding enc )
        {
            // Writes indented XML with a declaration in the given encoding; FileMode.Create
            // truncates any existing file at the path.
            XmlSerializer pSerializer = new XmlSerializer( typeof( PresetLablerConfig ) );
            System.IO.FileStream writer = new System.IO.FileStream( path, System.IO.FileMode.Create );
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = enc;
            settings.Indent = true;
            settings.OmitXmlDeclaration = false;
            XmlWriter xw = XmlWriter.Create( writer, settings );
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping an empty prefix to an empty namespace stops the serializer from adding the
            // xsi and xsd namespace declarations to the root element.
            ns.Add( "", "" );
            pSerializer.Serialize( xw, this, ns );
            xw.Close();
            writer.Close();
        }
    }

    // プラグインの設定をまとめるクラス
    public class PluginConfig
    {
        // プラグイン（作者が持つ版）の内部バージョン
        [XmlElement( "PluginVersion" )]
        public string pszPluginVersion;

        // プラグイン拡張機能全体での有効・無効フラグ
        [XmlElement( "ActivePlugin" )]
        public bool flgEnable;

        [XmlElement( "DateFormat" )]
        public DateFormat hDateFormat;

        public PluginConfig() { this.Init(); }

        public void Init()
        {
            this.pszPluginVersion = "PresetLabeler Ver 2.0.0.0";
            // When ActivePlugin is false, the labeler returns before touching any thumbnail.
            this.flgEnable = true;
            this.hDateFormat = new DateFormat();
        }
    }

    // 日付フォーマット
    public class DateFormat
    {
        [XmlElement( "Active" )]
        public bool flgEnableDateFormat;

        [XmlElement( "DaySepalator" )]
        public string pszDaySep;

        [XmlElement( "InterSepalator" )]
        public string pszInterSep;

        [XmlElement( "TimeSepalator" )]
        public string pszTimeSep;

        public DateFormat() { this.Init(); }

        public void Init()
        {
            this.flgEnableDateFormat = true;
            this.pszDaySep = "/";
            this.pszInterSep = " ";
            this.pszTimeSep = ":";
        }

        // 日付フォーマットを変換する
        public string ConvertFormat( string source )
        {
            // Empty separators are replaced with a space in the fields themselves, so the
            // replacement persists on this instance for later calls.
            if ( pszDaySep == string.Empty ) { pszDaySep = " "; }
            if ( pszInterSep == string.Empty ) { pszInterSep = " "; }
            if ( pszTimeSep == string.Empty ) { pszTimeSep = " "; }

            // yyyyMMdd hhmmss形式でない場合は元の値を返す
            string output = source;
            // Only strings of 14 ASCII digits are rewritten, split 4-2-2 and 2-2-2. With the
            // default separators, 12345678901234 becomes 1234/56/78 90:12:34; anything else, such
            // as 13 digits or text with letters, is returned unchanged.
            bool isMatch = System.Text.RegularExpressions.Regex.IsMatch( source, @"^[0-9]{14}$" );
            if ( isMatch )
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append( source.Substring( 0, 4 ) );
                sb.Append( pszDaySep );
                sb.Append( source.Substring( 4, 2 ) );
                sb.Append( pszDaySep );
                sb.Append( source.Substring( 6, 2 ) );
                sb.Append( pszInterSep );
                sb.Append( source.Substring( 8, 2 ) );
                sb.Append( pszTimeSep );
                sb.Append( source.Substring( 10, 2 ) );
                sb.Append( pszTimeSep );
                sb.Append( source.Substring( 12, 2 ) );

                output = sb.ToString();
            }

            return output;
        }
    }

    /// <summary>
    /// Pairs name keywords with the layout used on matching thumbnails: fixed front and back
    /// images, the text sections, and TypeIcon placement.
    /// </summary>
    public class Rule
    {
        [XmlElement( "Name" )]
        public string pszName;

        [XmlElement( "Active" )]
        public bool flgEnable;

        /// <summary>
        /// Every keyword must appear somewhere in the preset name for a custom rule to match.
        /// </summary>
        [XmlArray( "FilterKeywords" )]
        [XmlArrayItem( "Keyword" )]
        public string[] ppszKeywords;

        [XmlElement( "TypeIcon" )]
        public TypeTagElements hTypeElement;

        [XmlElement( "FixedTextures" )]
        public FixedTexture hFixedTexture;

        [XmlArray( "TextSection" )]
        [XmlArrayItem( "Section" )]
        public DrawElements[] phDrawElements;

        public Rule() { this.Init(); }

        public void Init()
        {
            this.flgEnable = false;
            this.pszName = "（ルール名に書き換えてください）";
            this.ppszKeywords = new string[ 1 ];
            this.ppszKeywords[ 0 ] = "（キーワードに書き換えてください）";
            this.hTypeElement = new TypeTagElements();
            this.hFixedTexture = new FixedTexture();
            this.phDrawElements = new DrawElements[ 1 ];
            this.phDrawElements[ 0 ] = new DrawElements();

        }

        /// <summary>
        /// Tests every keyword as a case-sensitive substring of the name; one missing keyword
        /// rejects the name, and an empty keyword array or empty keyword matches anything. E.g.
        /// keywords "Maid" and "Night" match "Maid_Night_x" but not "maid_Night_x".
        /// </summary>
        public bool IsTarget( string preset )
        {
            bool output = true;
            for ( int index = 0; index < this.ppszKeywords.Length; index++ )
            {
                int objIndexOf = preset.IndexOf( this.ppszKeywords[ index ] );
                if ( objIndexOf < 0 )
                {
                    output = false;
                    break;
                }
            }
            return output;
        }
    }

    // タイプタグを制御する
    public class TypeTagElements
    {
        [XmlElement( "Active" )]
        public bool flgEnable;

        [XmlElement( "Scale" )]
        public Vector3D hScale;

        [XmlElement( "Position" )]
        public Vector3D hPosition;

        public TypeTagElements() { this.Init(); }

        public void Init()
        {
            this.flgEnable = true;
            this.hScale = new Vector3D( 1.0f, 1.0f, 1.0f );
            this.hPosition = new Vector3D();
        }

    }

    /// <summary>
    /// Two optional whole-thumbnail images drawn unscaled at the top-left: the back image under the
    /// thumbnail, the front image over it before any text.
    /// </summary>
    public class FixedTexture
    {
        // このオブジェクトが有効かどうか
        [XmlElement( "Active" )]
        public bool flgEnable;

        // 前面画像（後に描画する）
        [XmlElement( "FrontTexture" )]
        public string pszFrontTexturePath;

        // 背面画像（先に描画する）
        [XmlElement( "Back_Texture" )]
        public string pszBackTexturePath;

        // コンストラクタ
        public FixedTexture() { this.Init(); }

        // 要素の初期化を行う
        public void Init()
        {
            this.flgEnable = false;
            this.pszFrontTexturePath = "（画像ファイルのパスに書き換えてください）";
            this.pszBackTexturePath = "（画像ファイルのパスに書き換えてください）";
        }

        // 対象の画像を生成する
        public Bitmap CreateBitmap( ETextureLayerLevel level )
        {
            // 初期化
            Bitmap bitmap = null;

            // フラグが立っており、かつファイルパスが存在しているか
            string channel = ( level == ETextureLayerLevel.Front ) ? this.pszFrontTexturePath : this.pszBackTexturePath;
            // Yields null, which the drawing code treats as no layer, when Active is off, the path
            // does not exist, or GDI+ cannot open the file; load errors go only to the Unity log.
            bool fileexists = System.IO.File.Exists( channel );
            if ( ( fileexists == true ) && ( this.flgEnable == true ) )
            {
                try
                {
                    bitmap = new Bitmap( channel );
                }
                catch ( System.Exception ex )
                {
                    string message = string.Format( "[PresetLabeler]: 画像ファイルとして開けません。{0}", channel );
                    UnityEngine.Debug.Log( message );
                    UnityEngine.Debug.Log( ex.ToString() );
                }
            }

            return bitmap;
        }
    }

    /// <summary>
    /// One text band: which name tag it shows, which edge it stacks from, and the panel, optional
    /// image, text offset and font used to draw it. The drawing code uses a section only when
    /// flgEnabled is set and nRefIndex is a valid tag index.
    /// </summary>
    public class DrawElements
    {
        // 識別用のタグ
        [XmlElement( "Name" )]
        public string pszSectionName;

        // 描画可能かどうか
        [XmlElement( "Active" )]
        public bool flgEnabled;

        // 情報セクション領域への挿入ポジション
        [XmlElement( "StackSide" )]
        public EDrawElementPosition flgStackSide;

        // 表示先のキーワードを配置順番
        [XmlElement( "RefIndex" )]
        public int nRefIndex;

        // 任意の画像を背面に描画する
        [XmlElement( "CustomTexture" )]
        public CustomTexture hCustomTexture;

        // 背面描画
        [XmlElement( "BackPanel" )]
        public BackPanel hBackPanel;

        // 文字列描画座標
        [XmlElement( "TextPosition" )]
        public TextPosition hTextPosition;

        // 文字列描画フォント
        [XmlElement( "Font" )]
        public FontData hFont;

        public DrawElements() { this.Init(); }

        public void Init()
        {
            this.pszSectionName = "（識別用の名称を自由に設定してください）";
            this.flgEnabled = false;
            this.flgStackSide = EDrawElementPosition.Top;
            // -1 fails the drawing code's range check, so a fresh section is never drawn even when
            // it is enabled.
            this.nRefIndex = -1; // エラー値
            this.hCustomTexture = new CustomTexture();
            this.hBackPanel = new BackPanel();
            this.hTextPosition = new TextPosition();
            this.hFont = new FontData();
        }
    }

    /// <summary>
    /// Optional per-section image; X is measured from the left edge, and Y is relative to the
    /// band's top edge with nYOffset subtracted.
    /// </summary>
    public class CustomTexture
    {
        // カスタムテクスチャの描画が有効かどうか
        [XmlElement( "Active" )]
        public bool flgEnable;

        [XmlElement( "FilePath" )]
        public string pszFilePath;

        [XmlElement( "XOffset" )]
        public int nXOffset;

        [XmlElement( "YOffset" )]
        public int nYOffset;

        public CustomTexture() { this.Init(); }

        public void Init()
        {
            this.flgEnable = false;
            this.pszFilePath = "（画像ファイルのパスに書き換えてください）";
            this.nXOffset = 0;
            this.nYOffset = 0;
        }

        /// <summary>
        /// Same contract as FixedTexture.CreateBitmap: returns null unless Active is set and the
        /// file exists and loads.
        /// </summary>
        public Bitmap CreateBitmap()
        {
            // 初期化
            Bitmap bitmap = null;

            // フラグが立っており、かつファイルパスが存在しているか
            bool fileexists = System.IO.File.Exists( this.pszFilePath );
            if ( ( fileexists == true ) && ( this.flgEnable == true ) )
            {
                try
                {
                    bitmap = new Bitmap( this.pszFilePath );
                }
                catch ( System.Exception ex )
                {
                    string message = string.Format( "[PresetLabeler]: 画像ファイルとして開けません。{0}", this.pszFilePath );
                    UnityEngine.Debug.Log( message );
                    UnityEngine.Debug.Log( ex.ToString() );
                }
            }

            return bitmap;
        }
    }

    public class BackPanel
    {
        /// <summary>
        /// Band height in pixels; it also sets how far the Top or Bottom cursor moves, so 0 leaves
        /// the next band at the same position.
        /// </summary>
        [XmlElement( "Height" )]
        public int nBackHeight;

        [XmlElement( "Color" )]
        public Color4D hBackColor;

        public BackPanel() { this.Init(); }

        public void Init()
        {
            this.nBackHeight = 0;
            this.hBackColor = new Color4D( 0x00, 0x00, 0x00, 0x00 );
        }

        /// <summary>
        /// Each call returns a new SolidBrush, which DrawResouces owns and later disposes.
        /// </summary>
        public System.Drawing.Brush CreateBrush()
        {
            System.Drawing.Brush brush = new System.Drawing.SolidBrush( this.hBackColor.DrawingColor );
            return brush;
        }
    }

    // 文字列描画座標
    public class TextPosition
    {
        [XmlElement( "LeftOffset" )]
        public float dXOffset;

        [XmlElement( "TopOffset" )]
        public float dYOffset;

        [XmlElement( "Alignment" )]
        public TextPosition.ECustomTextAlignment flgAlignment;

        public TextPosition() { this.Init(); }

        // 要素の初期化を行う
        public void Init()
        {
            this.dXOffset = 0.0f;
            this.dYOffset = 0.0f;
            this.flgAlignment = TextPosition.ECustomTextAlignment.Left;
        }

        public StringAlignment GetTextAlignment()
        {
            StringAlignment output = StringAlignment.Near;
            // Left and any unrecognised value map to Near, Center to Center and Right to Far; the
            // drawing code also uses the result to choose the X anchor.
            if ( this.flgAlignment == ECustomTextAlignment.Center ) { output = StringAlignment.Center; }
            else if ( this.flgAlignment == ECustomTextAlignment.Right ) { output = StringAlignment.Far; }

            return output;
        }

        // 描画位置調整フラグ
        public enum ECustomTextAlignment { Left, Center, Right, }
    }

    public class FontData
    {
        [XmlElement( "FamilyName" )]
        public string pszFamilyName;

        [XmlElement( "Size" )]
        public float dFontSize;

        [XmlElement( "BoldStyle" )]
        public bool flgEnableBold;

        [XmlElement( "ItalicStyle" )]
        public bool flgEnableItalic;

        [XmlElement( "Color" )]
        public Color4D hFontColor;

        public FontData() { this.Init(); }

        public void Init()
        {
            this.pszFamilyName = "メイリオ";
            this.dFontSize = 1.0f;
            this.flgEnableBold = false;
            this.flgEnableItalic = false;
            this.hFontColor = new Color4D( 0x00, 0x00, 0x00, 0x00 );
        }

        public System.Drawing.Font CreateFont()
        {
            // 装飾スタイルの取得
            System.Drawing.FontStyle fontstyle = System.Drawing.FontStyle.Regular;
            if ( this.flgEnableBold ) { fontstyle |= System.Drawing.FontStyle.Bold; }
            if ( this.flgEnableItalic ) { fontstyle |= System.Drawing.FontStyle.Italic; }

            // GraphicsUnit.Pixel makes the size an em height in pixels rather than points, so the
            // default 14.2 and 12 are pixel sizes on the thumbnail bitmap; Bold and Italic are
            // OR-ed onto Regular.
            System.Drawing.Font font = new System.Drawing.Font( this.pszFamilyName, this.dFontSize, fontstyle, GraphicsUnit.Pixel );
            return font;
        }

        public System.Drawing.Brush CreateBrush()
        {
            // Each call returns a new SolidBrush in the font colour, which DrawResouces owns and
            // later disposes.
            System.Drawing.Brush brush = new System.Drawing.SolidBrush( this.hFontColor.DrawingColor );
            return brush;
        }
    }

    // 色を定義する
    public class Color4D
    {
        [XmlElement( "A" )]
        public int A;

        [XmlElement( "R" )]
        public int R;

        [XmlElement( "G" )]
        public int G;

        [XmlElement( "B" )]
        public int B;

        /// <summary>
        /// Excluded from the XML, so only the four integer channels are written to or read from the
        /// file.
        /// </summary>
        [XmlIgnore]
        public System.Drawing.Color DrawingColor
        {
            get { return this.GetSystemDrawingColor(); }
            set { this.SetSystemDrawingColor( value ); }
        }

        // コンストラクタ
        public Color4D() { this.Init(); }

        /// <summary>
        /// The argument order is alpha, red, green, blue, the same order Color.FromArgb takes.
        /// </summary>
        public Color4D( int a, int r, int g, int b )
        {
            this.A = a;
            this.R = r;
            this.G = g;
            this.B = b;
        }

        // 要素の初期化を行う
        public void Init()
        {
            this.A = 0x00;
            this.R = 0x00;
            this.G = 0x00;
            this.B = 0x00;
        }

        // Color （.NET）からColor4Dに代入する
        protected void SetSystemDrawingColor( System.Drawing.Color rhs )
        {
            this.A = rhs.A;
            this.R = rhs.R;
            this.G = rhs.G;
            this.B = rhs.B;
        }

        // このオブジェクトを Color （.NET）に代入して返す
        protected System.Drawing.Color GetSystemDrawingColor()
        {
            // 値の範囲内に収める
            this.A = Math.Max( 0, Math.Min( 255, this.A ) );
            // Like A above, each channel is clamped to 0–255 and the clamped value is stored back
            // in its field, because Color.FromArgb rejects values outside that range; e.g. R = 300
            // becomes 255 and G = -5 becomes 0.
            this.R = Math.Max( 0, Math.Min( 255, this.R ) );
            this.G = Math.Max( 0, Math.Min( 255, this.G ) );
            this.B = Math.Max( 0, Math.Min( 255, this.B ) );

            System.Drawing.Color color = System.Drawing.Color.FromArgb( this.A, this.R, this.G, this.B );
            return color;
        }
    }
}
