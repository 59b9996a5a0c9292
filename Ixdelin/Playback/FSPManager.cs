// 考场教学的录像（加载界面读入）。
namespace Ixdelin.Playback
{
    public class FSPManager
    {
        /// <summary>
        /// One shared instance, created when the class is first used.
        /// </summary>
        public static FSPManager instance { get; } = new FSPManager();

        public FSPData fspStatus;
    }
}
