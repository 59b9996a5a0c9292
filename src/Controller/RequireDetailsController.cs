/*
 * Supplies numbered requirement and judgment text for one module. The constructor hands both text
 * builders to RequireDetailsBridge. SetText parses the JSON and keeps the subject2 list in
 * Subject2Menu or the subject3 list elsewhere, and SetKey picks the module. Both builders search
 * that list, so SetText must run before the bridge calls them.
 */
using System.Collections.Generic;
using Ixdelin.Entity;
using Ixdelin.Manager.Controller;
using HotFix_Project.Util;
using Newtonsoft.Json;
using UnityEngine;

namespace HotFix_Project.Controller
{
    public class RequireDetailsController
    {
        private RequiresData _requiresData;
        private List<RequireItem> datas;
        /// <summary>
        /// Stays null until SetKey runs; a null key then matches no module, so both builders return
        /// an empty string.
        /// </summary>
        private string key = null;

        public RequireDetailsController()
        {
            Logs.Log("执行方法");
            RequireDetailsBridge.GetJudgeBody = GetJudgeBody;
            RequireDetailsBridge.GetRequireBody = GetRequireBody;
        }

        private string GetRequireBody()
        {
            var data = datas.Find(x => x.moduleName.Equals(key));
            var str = string.Empty;
            if (data != null)
            {
                Logs.Log("模块" + key);
                for (var i = 0; i < data.requireMsg.Count; i++)
                {
                    // Each message becomes one numbered line, so two messages A and B give
                    // "1、A\n2、B\n".
                    str = str + (i + 1) + "、";

                    str += data.requireMsg[i];
                    str += "\n";
                }
            }

            return str;
        }

        private string GetJudgeBody()
        {
            var data = datas.Find(x => x.moduleName.Equals(key));
            var str = string.Empty;
            if (data != null)
            {
                // Built the same way as GetRequireBody, but from judgmentMsg.
                for (var i = 0; i < data.judgmentMsg.Count; i++)
                {
                    str = str + (i + 1) + "、";
                    str += data.judgmentMsg[i];
                    str += "\n";
                }
            }

            return str;
        }

        public void SetText(string body)
        {
            _requiresData = JsonConvert.DeserializeObject<RequiresData>(body);

            bool isSubject2 = GlobalStore.SceneName.Equals("Subject2Menu");

            datas = isSubject2 ? _requiresData.subject2 : _requiresData.subject3;
        }

        /// <summary>
        /// 设置需要进入的Key
        /// </summary>
        /// <param name="k"></param>
        public void SetKey(string k)
        {
            key = k;
        }
    }
}
