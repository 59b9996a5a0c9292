/*
 * Plain data carrying prompt texts and a registration delay for hot-fix steps.
 */
namespace Ixdelin.HotFix
{
    /// <summary>
    /// 科目三项目场景交给热更步骤的配置：语音提示、结束提示与延迟注册时间
    /// </summary>
    public class BaseHotfixBridge
    {
        /// <summary>
        /// 延迟多少秒再注册步骤，0 为立即
        /// </summary>
        public float delayed;
        /// <summary>
        /// Arrays default to empty, not null.
        /// </summary>
        public string[] readTexts = new string[0];
        public string readText;
        public string[] endSpeakTexts = new string[0];
    }
}
