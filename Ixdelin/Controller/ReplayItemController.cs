// 回放列表中的一项：保存并显示一条录像的文件名、考生、项目、时间和成绩。
using UnityEngine;

namespace Ixdelin.Controller
{
    /// <summary>
    /// One recording's row; SetMessage is the only method here that fills it.
    /// </summary>
    public class ReplayItemController : MonoBehaviour
    {
        public string fileName;
        public string userName;
        public string projectName;
        public string time;
        public string score;

        /// <summary>
        /// Overwrites all five fields at once, storing the values as given, null included.
        /// </summary>
        public void SetMessage(string fileName, string userName, string projectName, string time, string score)
        {
            this.fileName = fileName;
            this.userName = userName;
            this.projectName = projectName;
            this.time = time;
            this.score = score;
        }
    }
}
