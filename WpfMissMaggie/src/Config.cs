/*
 * Holds the user's settings as public properties and round-trips them through XmlSerializer.
 * LoadFromFile returns a fresh default instance when the file is absent, and otherwise the
 * deserialized one. SaveToFile rewrites the whole file from the given instance.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace MissMaggie
{
    /// <summary>
    /// 程序设置，保存在 exe 旁的 config.xml 中
    /// </summary>
    public class Config
    {
        /// <summary>
        /// 壁纸位置，每项对应设置窗口的一个单选按钮
        /// </summary>
        public enum WallPaperMode
        {
            /// <summary>
            /// Stored in the file by member name, so renaming a member makes older files fail to
            /// load. The numeric order also differs from WPSTYLE: Stretch is 0 here but
            /// WPSTYLE_STRETCH is 2, so convert case by case, not by cast.
            /// </summary>
            Stretch,
            Center,
            Tile,
            KeepAspect,
            CropToFit
        }

        public bool AutoStart { get; set; }
        public bool AutoDownload { get; set; }
        public bool AutoSetWallPaper { get; set; }
        public bool AutoQuit { get; set; }
        public bool AutoMinimize { get; set; }
        /// <summary>
        /// Initializers run in the constructor, which XmlSerializer also calls, so an element
        /// missing from the file keeps its default value.
        /// </summary>
        public string StoreFolder { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "MissMaggie");
        /// <summary>
        /// Compared with Type.ToString() of each plug-in class in PluginManager.GetPlugin, so it
        /// must be a full type name.
        /// </summary>
        public string PluginFileName { get; set; } = "WallPaper.Download.Bing";
        public WallPaperMode Mode { get; set; } = WallPaperMode.Stretch;

        /// <summary>
        /// 读取配置；文件不存在时（首次运行）返回默认配置
        /// </summary>
        public static Config LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                return new Config();
            }
            using (var stream = File.OpenRead(path))
            {
                // A file that exists but is malformed makes Deserialize throw
                // InvalidOperationException instead of falling back to defaults.
                return (Config)new XmlSerializer(typeof(Config)).Deserialize(stream);
            }
        }

        public static void SaveToFile(Config config, string path)
        {
            // File.Create truncates an existing file before anything is written to it.
            using (var stream = File.Create(path))
            {
                new XmlSerializer(typeof(Config)).Serialize(stream, config);
            }
        }
    }
}
