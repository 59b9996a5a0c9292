/*
 * Builds the top tip list from a project's judge items by appending their names in dictionary
 * order and logging the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ixdelin.Controller
{
    /// <summary>
    /// 顶部提示框：显示当前项目的评判项列表
    /// </summary>
    public class TopTipBox
    {
        public List<string> steps = new List<string>();

        public void ClearSteps()
        {
            steps.Clear();
        }

        public void CreateStep(Dictionary<string, JudgeData> judgeDatas)
        {
            // Appends without clearing, so call ClearSteps first or earlier names remain; an empty
            // dictionary adds nothing.
            foreach (string name in judgeDatas.Keys)
            {
                steps.Add(name);
            }
            Debug.Log("提示框项目：" + string.Join("、", steps));
        }
    }
}
