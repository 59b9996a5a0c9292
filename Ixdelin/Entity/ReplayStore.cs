// 回放状态：是否在回放、回放的录像内容及所属科目。
namespace Ixdelin.Entity
{
    public static class ReplayStore
    {
        public static bool IsReplay;

        /// <summary>
        /// 录像的 JSON 内容，交给 PlaybackManager.DeserializeObjectJson 播放。
        /// </summary>
        public static string ReplayContent;

        public static Subject Subject;
    }
}
