/*
 * Holds subject-three configuration: judge items keyed first by project name, then by item name,
 * plus global settings that Init replays into the hot-update controller by name.
 */
using System.Collections.Generic;
using Ixdelin.HotFix;
using UnityEngine;

namespace Ixdelin.Controller
{
    /// <summary>
    /// 科目三配置：每个项目的评判项（项目名 -> 评判项名 -> 评判项）和全局配置
    /// </summary>
    public class Subject3Config
    {
        public Dictionary<string, Dictionary<string, JudgeData>> stepsConfig = new Dictionary<string, Dictionary<string, JudgeData>>();
        public GlobalConfig globalConfig = new GlobalConfig();
    }

    /// <summary>
    /// 本次考试的全局评判设置。键为热更 Subject3Controller 的设置方法名（如 "SetMaxCarSpeed"）或公有字段名
    /// （如 "activeTurnLightTime"），Init 把这些设置重新交给热更控制器，撤掉项目中途改过的值。
    /// </summary>
    public class GlobalConfig
    {
        public Dictionary<string, object> settings = new Dictionary<string, object>();

        public void Init()
        {
            foreach (KeyValuePair<string, object> setting in settings)
            {
                // Each entry becomes CallHotfix(key, value). A method with that name is invoked
                // with the value; otherwise the public field of that name is set. A key matching
                // neither throws.
                Subject3ControllerBridge.Instance.CallHotfix(setting.Key, setting.Value);
            }
            Debug.Log("重置全局配置，共" + settings.Count + "项");
        }
    }
}
