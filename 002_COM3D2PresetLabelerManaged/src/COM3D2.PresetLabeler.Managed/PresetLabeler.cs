/*
 * Stamps text labels onto preset-button thumbnails once the game has positioned them. For each
 * button under the given object, the file name is split on underscores into tags and a rule from
 * the XML config is chosen. The thumbnail texture is then copied into a GDI+ Bitmap, drawn on, and
 * written back into the same Texture2D. DrawResouces holds the bitmaps, brushes and fonts built
 * from one rule, indexed in step with that rule's draw elements, so the drawing loop looks both up
 * with the same index. The config is reloaded from disk on every call, and the whole pass is
 * skipped when the plugin's active flag is off.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

using UnityEngine;

namespace COM3D2.PresetLabeler.Managed
{
    // PresetLabeler 本体クラス
    public class PresetLabeler
    {
        // AdjustTargetPositionに対してのポストコール
        public static void PostCalledOnAdjustTargetPosition( PresetCtrl hPresetCtrl, GameObject go, UIScrollView scrollView )
        {
            // 設定ファイルの読込
            PresetLablerConfig hConfig = PresetLablerConfig.LoadXML( string.Empty );

            // 拡張機能の無効化フラグが立っている場合は処理しない
            if ( !hConfig.hPlugin.flgEnable )
            {
                return;
            }

            // GDI Strings
            StringFormat format = new StringFormat();
            // Vertical centring makes each string's Y coordinate the middle line of its band
            // rather than its top edge; the horizontal Alignment is set per section inside the
            // loop.
            format.LineAlignment = StringAlignment.Center;

            // GDI Points
            System.Drawing.Point pos0 = new System.Drawing.Point( 0, 0 );

            // 描画リソース管理クラス
            DrawResouces hGeneralDraws = new DrawResouces( hConfig.phGeneralRules[ 0 ] );
            DrawResouces hCustomDraws = null;
            DrawResouces hTargetResource = null;
            Rule hRuleElement = null;

            // プリセットボタンをなぞる
            foreach ( Transform child in go.transform )
            {
                // プリセット名
                string pszPresetName = System.IO.Path.GetFileNameWithoutExtension( child.gameObject.name );

                // 情報タグ（_で分割する）
                string[] pszPresetRefTags = pszPresetName.Split( '_' );

                // プリセットボタンからUIパーツを取得
                UITexture dstUITexture = child.gameObject.GetComponent<UITexture>();

                // UITexutreからTexture2Dを取得
                Texture2D dstTexture = dstUITexture.mainTexture as Texture2D;

                // Texture2DをBitmapに変換する
                Bitmap bitmap = ConvertTex2DtoBMP( dstTexture );
                // （多分）XY反転とRGBA(A:RはあるのにG,Bがない?)がおかしかったので、調整しています。幅&高さは問題ありませんでした。
                

                // ルールを検査
                int matchNo = -1;
                // The first custom rule whose keywords all occur in the name wins, and later
                // matching rules are ignored; the rule's own Active flag is not consulted in this
                // test.
                for ( int index = 0; index < hConfig.phCustomRules.Length; index++ )
                {
                    bool flgMatch = hConfig.phCustomRules[ index ].IsTarget( pszPresetName );
                    if ( flgMatch == true )
                    {
                        matchNo = index; break;
                    }
                }

                // 該当するルールがある場合
                if ( matchNo >= 0 )
                {
                    hRuleElement = hConfig.phCustomRules[ matchNo ];

                    // 転写先の描画リソースを作成
                    hCustomDraws = new DrawResouces( hRuleElement );
                    hTargetResource = hCustomDraws;
                }
                else
                {
                    hRuleElement = hConfig.phGeneralRules[ 0 ];
                    hTargetResource = hGeneralDraws;
                }

                // 固定テクスチャ（背面）
                if ( hTargetResource.hBMPBackTexture != null )
                {
                    // The back image must sit underneath, so a fresh canvas of the thumbnail's
                    // size gets the back image first and the thumbnail over it; both are drawn
                    // unscaled at the origin, so a larger back image is cropped.
                    Bitmap hComposeImage = new Bitmap( bitmap.Width, bitmap.Height );
                    System.Drawing.Graphics g1 = System.Drawing.Graphics.FromImage( hComposeImage );
                    g1.DrawImageUnscaled( hTargetResource.hBMPBackTexture, pos0 ); // 後面画像
                    g1.DrawImageUnscaled( bitmap, pos0 ); // クローンイメージ
                    g1.Dispose();

                    // 後面描画 と 作業用をとっかえ
                    bitmap.Dispose();
                    bitmap = hComposeImage;
                }

                // グラフィック描画オブジェクトの用意
                System.Drawing.Graphics g = System.Drawing.Graphics.FromImage( bitmap );

                // 固定テクスチャ（前面）
                if ( hTargetResource.hBMPFrontTexture != null )
                {
                    g.DrawImageUnscaled( hTargetResource.hBMPFrontTexture, pos0 );
                }

                // Top sections stack downward from y = 0 and Bottom sections stack upward from the
                // bitmap height. With the default rule on a 100-pixel-high bitmap, section 0 (Top,
                // 16) fills 0–16 and moves topOffset to 16. Section 1 (Bot, 11) lowers botOffset
                // to 89 first and fills 89–100. Section 2 (Top, 11) then fills 16–27.
                int topOffset = 0, botOffset = bitmap.Height;
                for ( int index = 0; index < hRuleElement.phDrawElements.Length; index++ )
                {
                    // A section whose nRefIndex is -1 (the constructor default) or past the last
                    // tag is skipped entirely and reserves no space in either stack.
                    bool flgRefIndexed = ( ( hRuleElement.phDrawElements[ index ].nRefIndex >= 0 ) && ( hRuleElement.phDrawElements[ index ].nRefIndex < pszPresetRefTags.Length ) );
                    if ( hRuleElement.phDrawElements[ index ].flgEnabled )
                    {
                        // 参照先インデックスが正しい場合のみ描画する
                        if ( flgRefIndexed )
                        {
                            // 表示位置が Bot 固定
                            if ( hRuleElement.phDrawElements[ index ].flgStackSide == EDrawElementPosition.Bot )
                            {
                                // Bottom sections move the cursor before drawing so that their
                                // band ends where the previous bottom band began; Top sections
                                // move it only after drawing.
                                botOffset -= hRuleElement.phDrawElements[ index ].hBackPanel.nBackHeight;
                            }

                            // 背面画像
                            if ( hTargetResource.phBMPCustomTextures[ index ] != null )
                            {
                                System.Drawing.Point pos = new System.Drawing.Point();
                                pos.X = hRuleElement.phDrawElements[ index ].hCustomTexture.nXOffset;
                                // nYOffset is subtracted, so a positive value raises the image
                                // above the band's top edge.
                                pos.Y = -( hRuleElement.phDrawElements[ index ].hCustomTexture.nYOffset );
                                pos.Y += ( ( hRuleElement.phDrawElements[ index ].flgStackSide == EDrawElementPosition.Top ) ? topOffset : botOffset );

                                g.DrawImageUnscaled( hTargetResource.phBMPCustomTextures[ index ], pos );
                            }

                            // 背面塗り潰し
                            int backHeight = hRuleElement.phDrawElements[ index ].hBackPanel.nBackHeight;
                            int backOffset = ( hRuleElement.phDrawElements[ index ].flgStackSide == EDrawElementPosition.Top ) ? topOffset : botOffset;
                            g.FillRectangle( hTargetResource.phBackPanelBrushs[ index ], 0, backOffset, bitmap.Width, backHeight );

                            // 文字列の書き込み
                            string pszRefString = pszPresetRefTags[ hRuleElement.phDrawElements[ index ].nRefIndex ].Trim();

                            // 日付フォーマットの読み替えを行う処理
                            if ( hConfig.hPlugin.hDateFormat.flgEnableDateFormat )
                            {
                                pszRefString = hConfig.hPlugin.hDateFormat.ConvertFormat( pszRefString );
                            }

                            // テキストアラインメントに合わせて座標を計算
                            format.Alignment = hRuleElement.phDrawElements[ index ].hTextPosition.GetTextAlignment();
                            System.Drawing.PointF textpt = new System.Drawing.PointF();
                            textpt.X = hRuleElement.phDrawElements[ index ].hTextPosition.dXOffset;
                            // dXOffset is measured from the left edge, the centre or the right
                            // edge depending on alignment; e.g. Center on a 128-wide bitmap with
                            // offset 0 anchors the text at x = 64.
                            if ( format.Alignment == StringAlignment.Center ) { textpt.X += ( bitmap.Width / 2.0f ); }
                            else if ( format.Alignment == StringAlignment.Far ) { textpt.X += ( bitmap.Width ); }
                            // Y is the band's middle minus dYOffset; default section 0 gives 0 +
                            // 16 / 2 - (-1.5) = 9.5, so a negative offset moves text down.
                            textpt.Y = backOffset + ( backHeight / 2.0f ) - ( hRuleElement.phDrawElements[ index ].hTextPosition.dYOffset );

                            // 文字列を書き込む
                            g.DrawString( pszRefString, hTargetResource.phFonts[ index ], hTargetResource.phTextBrushs[ index ], textpt, format );

                            // 表示位置が Top 固定の場合
                            if ( hRuleElement.phDrawElements[ index ].flgStackSide == EDrawElementPosition.Top )
                            {
                                topOffset += hRuleElement.phDrawElements[ index ].hBackPanel.nBackHeight;
                            }
                        }
                    }
                }

                // Graphicクラス解放
                g.Dispose();

                // カスタムマージネントの解放
                if ( hCustomDraws != null )
                {
                    hCustomDraws.ReleaseAll();
                }

                // 描画済みのBitmapを取得して、元のTexture2Dへ上描きします。
                Color32[] colors = ConvertBMPtoColor32Array( bitmap );
                // The array has width × height entries in Unity's row order, so it replaces every
                // pixel of the texture; Apply pushes the change to the GPU copy.
                dstTexture.SetPixels32( colors );
                dstTexture.Apply();

                // 完成したTexture2Dを描画元のUITextureインスタンスへ設定します。
                dstUITexture.mainTexture = dstTexture;

                // リソースを解放
                bitmap.Dispose();

                // ジャンルタグの描画
                if ( hRuleElement.hTypeElement.flgEnable )
                {
                    foreach ( Transform drawObject in child.gameObject.transform )
                    {
                        // Only direct children named exactly TypeIcon are moved and scaled, using
                        // the matched rule's values.
                        if ( drawObject.gameObject.name == "TypeIcon" )
                        {
                            drawObject.gameObject.transform.localScale = hRuleElement.hTypeElement.hScale.GetVector3();
                            drawObject.gameObject.transform.localPosition = hRuleElement.hTypeElement.hPosition.GetVector3();
                        }
                    }
                }
            }

            // 描画リソースを全て解放
            hGeneralDraws.ReleaseAll();
            format.Dispose();
        }

        // Texture2D を Bitmap に変換する
        protected static Bitmap ConvertTex2DtoBMP( Texture2D tex )
        {
            // GetPixels32 yields rows bottom-up while a Bitmap is top-down. Bytes are written B,
            // G, R, A because that is how Format32bppArgb lays out a pixel in memory. The final
            // Rotate180FlipX, which amounts to a vertical flip, turns the rows right way up.
            Color32[] pixels = tex.GetPixels32();
            Bitmap output = new Bitmap( tex.width, tex.height );

            BitmapData imageData = output.LockBits( new System.Drawing.Rectangle( 0, 0, output.Width, output.Height ), ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb );
            // Width × 4 bytes per row equals the locked stride for 32-bit pixels, so the whole
            // image can be copied as one contiguous block.
            byte[] byteArray = new byte[ output.Width * output.Height * 4 ];
            Marshal.Copy( imageData.Scan0, byteArray, 0, byteArray.Length );

            for ( int index = 0; index < pixels.Length; index++ )
            {
                byteArray[ index * 4 + 0 ] = pixels[ index ].b;
                byteArray[ index * 4 + 1 ] = pixels[ index ].g;
                byteArray[ index * 4 + 2 ] = pixels[ index ].r;
                byteArray[ index * 4 + 3 ] = pixels[ index ].a;
            }
            Marshal.Copy( byteArray, 0, imageData.Scan0, byteArray.Length );

            output.UnlockBits( imageData );
            output.RotateFlip( RotateFlipType.Rotate180FlipX );
            return output;
        }


        // Bitmap を Color32 配列に変換する
        protected static Color32[] ConvertBMPtoColor32Array( Bitmap bmp )
        {
            Color32[] output = new Color32[ bmp.Width * bmp.Height ];

            // ちょっとおかしい部分
            bmp.RotateFlip( RotateFlipType.Rotate180FlipX );

            BitmapData imageData = bmp.LockBits( new System.Drawing.Rectangle( 0, 0, bmp.Width, bmp.Height ), ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb );
            byte[] byteArray = new byte[ bmp.Width * bmp.Height * 4 ];
            Marshal.Copy( imageData.Scan0, byteArray, 0, byteArray.Length );

            // Reverses the byte mapping of ConvertTex2DtoBMP, moving memory order B, G, R, A into
            // the matching Color32 fields.
            for ( int index = 0; index < output.Length; index++ )
            {
                output[ index ].b = byteArray[ index * 4 + 0 ];
                output[ index ].g = byteArray[ index * 4 + 1 ];
                output[ index ].r = byteArray[ index * 4 + 2 ];
                output[ index ].a = byteArray[ index * 4 + 3 ];
            }
            bmp.UnlockBits( imageData );
            return output;
        }
    }

    // 描画素材を一元管理するクラス
    public class DrawResouces
    {
        /// <summary>
        /// The two fixed layers are null when their texture is disabled, missing or unreadable, and
        /// the drawing code skips a null layer.
        /// </summary>
        public Bitmap hBMPFrontTexture;

        public Bitmap hBMPBackTexture;

        /// <summary>
        /// One entry per draw element of the rule, at the same index; an entry is null when that
        /// element's custom texture is inactive or cannot be loaded.
        /// </summary>
        public Bitmap[] phBMPCustomTextures;

        public System.Drawing.Brush[] phBackPanelBrushs;

        public System.Drawing.Brush[] phTextBrushs;

        public System.Drawing.Font[] phFonts;

        public DrawResouces( Rule rule )
        {
            this.hBMPFrontTexture = rule.hFixedTexture.CreateBitmap( ETextureLayerLevel.Front );
            this.hBMPBackTexture = rule.hFixedTexture.CreateBitmap( ETextureLayerLevel.Back );

            int maxInstanceCount = rule.phDrawElements.Length;
            this.phBMPCustomTextures = new Bitmap[ maxInstanceCount ];
            this.phBackPanelBrushs = new System.Drawing.SolidBrush[ maxInstanceCount ];
            this.phTextBrushs = new System.Drawing.SolidBrush[ maxInstanceCount ];
            this.phFonts = new System.Drawing.Font[ maxInstanceCount ];

            for ( int index = 0; index < maxInstanceCount; index++ )
            {
                this.phBMPCustomTextures[ index ] = rule.phDrawElements[ index ].hCustomTexture.CreateBitmap();
                this.phBackPanelBrushs[ index ] = rule.phDrawElements[ index ].hBackPanel.CreateBrush();
                this.phTextBrushs[ index ] = rule.phDrawElements[ index ].hFont.CreateBrush();
                this.phFonts[ index ] = rule.phDrawElements[ index ].hFont.CreateFont();
            }
        }

        /// <summary>
        /// Disposes everything the constructor built; brushes and fonts need no null check because
        /// the constructor creates one of each for every element.
        /// </summary>
        public void ReleaseAll()
        {
            if ( this.hBMPFrontTexture != null ) { this.hBMPFrontTexture.Dispose(); }
            if ( this.hBMPBackTexture != null ) { this.hBMPBackTexture.Dispose(); }

            for ( int index = 0; index < this.phBMPCustomTextures.Length; index++ )
            {
                if ( this.phBMPCustomTextures[ index ] != null ) { this.phBMPCustomTextures[ index ].Dispose(); }

                this.phBackPanelBrushs[ index ].Dispose();
                this.phTextBrushs[ index ].Dispose();
                this.phFonts[ index ].Dispose();
            }
        }
    }
}
