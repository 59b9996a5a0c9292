// 录像数据（JSON）：车在各时刻的位置和旋转，
// 如 {"frames":[{"t":0,"position":[x,y,z],"rotation":[x,y,z]}, ...]}，t 为秒，rotation 为欧拉角。
using System.Collections.Generic;

namespace Ixdelin.Playback
{
    public class FSPData
    {
        public List<FSPFrame> frames;
    }

    public class FSPFrame
    {
        /// <summary>
        /// Play walks frames in order, so t should ascend.
        /// </summary>
        public float t;
        /// <summary>
        /// Needs at least three values, as does rotation.
        /// </summary>
        public float[] position;
        public float[] rotation;
    }
}
