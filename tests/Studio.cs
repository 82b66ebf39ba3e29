/*
 * Helpers every test class shares: paths beside the plugin assembly, Open for a fresh studio in
 * photo mode with the window shown, Run to feed commands and capture the console, and Blend to
 * read a shape key.
 */
using System;
using System.IO;
using Example;
using COM3D2.StudioExFaceManager.Plugin;

namespace Tests
{
    // 例のホストを通してプラグインを動かす
    public static class Studio
    {
        public static readonly string Dir = Path.GetDirectoryName(typeof(StudioExFaceManager).Assembly.Location);
        public static readonly string ConfigPath = Path.Combine(Dir, "Config", "StudioExFaceManager.xml");
        /// <summary>
        /// Two folders above the plugin's folder.
        /// </summary>
        public static readonly string FaceDir = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Dir)), "PhotoModeData", "MyFace(StduioEx)");

        // 既定の設定で写真モードに入り、窓を開いたスタジオ
        public static StudioHost Open(params string[] lines)
        {
            // Deleting the config makes each Open start from the default settings.
            File.Delete(ConfigPath);
            StudioHost host = new StudioHost();
            Run(host, "scene SceneTitle", "scene ScenePhotoMode", "keys LeftControl T", "frame", "frame");
            Run(host, lines);
            return host;
        }

        // コマンドを実行し、コンソールに出たものを返す（例外が出たら失敗）
        public static string Run(StudioHost host, params string[] lines)
        {
            StringWriter writer = new StringWriter();
            TextWriter old = Console.Out;
            Console.SetOut(writer);
            try
            {
                foreach (string line in lines) host.Run(line);
            }
            finally
            {
                // Restored in finally so a throwing command doesn't leave later tests writing into
                // this buffer.
                Console.SetOut(old);
            }
            Xunit.Assert.DoesNotContain("[Exception]", writer.ToString());
            return writer.ToString();
        }

        // メイドのシェイプキーの値
        public static float Blend(Maid maid, string key)
        {
            // hash maps the key name to its index in the blend set's value array.
            return maid.body0.Face.morph.dicBlendSet["通常"][(int)maid.body0.Face.morph.hash[key]];
        }
    }
}
