// 全局状态：版本号、当前场景、所选视频等，由主程序和热更层共同读写。
namespace Ixdelin.Entity
{
    public static class GlobalStore
    {
        /// <summary>
        /// 客户端版本。热更层通过反射读取公开静态属性 Version。
        /// </summary>
        public static string Version { get; set; } = "1.5.5.5";

        /// <summary>
        /// 教学视频（考场线路）名。热更层通过反射读写（公开静态 string 属性）。
        /// </summary>
        public static string VideoTeachName { get; set; } = "";

        /// <summary>
        /// 当前场景名，如 "Subject2Menu"、"Subject3Menu"。
        /// </summary>
        public static string SceneName = "";

        /// <summary>
        /// 菜单里选中项目对应的视频名。
        /// </summary>
        public static string VideoName = "";

        /// <summary>
        /// 加载界面开始时置为 true，表示之后可返回菜单。
        /// </summary>
        public static bool IsBackMenu;
    }
}
