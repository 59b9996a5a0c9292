/*
 * Builds the replay list from files on disk. Init fills any unset references from
 * ReplayListBridge, builds the list and shows contentBox. A rebuild makes sure the subject folder
 * exists and returns the old rows to the pool. It then spawns one pooled ReplayItem per file and
 * passes the row the file's name parts and creation time.
 */
using Ixdelin.Base;
using Ixdelin.Manager;
using Ixdelin.Controller;
using UnityEngine;
using System.IO;
using Ixdelin.Util;
using Ixdelin.Event;
using HotFix_Project.Util;
namespace HotFix_Project.Controller
{
    /// <summary>
    /// 回放界面列表控制器
    /// </summary>
    public class ReplayListController
    {

        public GameObject contentBox;

        //保底的Item
        public Transform itemParent;

        public GameObject replayItem;

        private string[] _strings;
        private string _time;
        private const string ReplayItem = "ReplayItem";

        void Init()
        {
            if (!contentBox)
            {
                contentBox = Ixdelin.Manager.Controller.ReplayListBridge.contentBox;
            }

            if (!itemParent)
            {
                itemParent = Ixdelin.Manager.Controller.ReplayListBridge.itemParent;
            }

            if (!replayItem)
            {
                replayItem = Ixdelin.Manager.Controller.ReplayListBridge.replayItem;
            }
            OnSetReplayList(null);
            contentBox.SetActive(true);
        }

        void OnSetReplayList(EventData obj)
        {
            // The folder is FileUtil.FilePath plus the subject name, "subject2" or "subject3",
            // that ModuleBtnClick.OnFinish stores.
            var subjectPath = Path.Combine(FileUtil.FilePath, Playback_Settings.Instance.subjectName);
            //检查文件夹是否存在
            DirectoryInfo folder = new DirectoryInfo(subjectPath);
            if (!folder.Exists)
            {
                Logs.Log("文件夹不存在,创建新文件夹" + subjectPath);
                Directory.CreateDirectory(subjectPath);
            }
            //拿到文件夹里的所有路径
            var files = FileUtil.GetFilesByDir();
            // Clear runs before the null check, so a null file list still leaves an emptied list.
            Clear();
            if (files == null) return;
            PoolsManager poolsManager = Singleton<PoolsManager>.Instance;
            poolsManager.CreateSubPool(ReplayItem, replayItem);

            foreach (var fileInfo in files)
            {
                // Each row shows the file's creation time in the "yyyy-MM-dd HH:mm:ss" form.
                _time = fileInfo.CreationTime.ToString("yyyy-MM-dd HH:mm:ss");
                Logs.Log(fileInfo.Name + "————" + _time);
                //添加到列表中
                GameObject replayListItem = poolsManager.Spawn(ReplayItem);
                replayListItem.SetActive(true);
                replayListItem.transform.SetParent(itemParent);
                // Splits the name on both '&' and '.', so "A&B.C" gives "A", "B", "C"; each name
                // must give at least three parts for the indexes below.
                _strings = fileInfo.Name.Split('&','.');
                replayListItem.GetComponent<ReplayItemController>().SetMessage(fileInfo.Name,
                    _strings[0],_strings[1],_time,_strings[2]);
            }
        }

        private void Clear()
        {
            PoolsManager poolsManager = Singleton<PoolsManager>.Instance;
            // Walks backward and stops before index 0, so the first child of itemParent, the
            // fallback item, is never despawned.
            for (int i = itemParent.childCount - 1; i > 0; i--)
            {
                poolsManager.DeSpawn(itemParent.GetChild(i).gameObject);
            }
        }
    }
}
