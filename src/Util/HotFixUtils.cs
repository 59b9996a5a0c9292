/*
 * Checks whether the client version is new enough. It finds the public property named Version on
 * GlobalStore through reflection and reads its value as text. It then compares that text, part by
 * part, either with a fixed baseline chosen by Application.platform or with a baseline the caller
 * passes in. Both comparisons split on '.', require the same number of parts, and compare the
 * parts as integers from left to right. The first part that differs decides the result, and equal
 * versions count as meeting the baseline. Each step is logged through Logs.
 */
using Ixdelin.Entity;
using UnityEngine;
using System;
using System.Reflection;

namespace HotFix_Project.Util
{
    public static class HotFixUtils
    {
        public static bool CheckVersion()
        {
            //获取类型
            var globalStore= typeof(GlobalStore);
            //获取属性
            PropertyInfo[]properties= globalStore.GetProperties();
            foreach (var item in properties)
            {
                if (item.Name.Equals("Version"))
                {
                    // The value is converted with ToString and compared with this platform's
                    // baseline.
                    return CompareVersion(item.GetValue("Version").ToString());
                }
            }

            // Reached only when GlobalStore has no public property named Version.
            return false;
        }

        public static bool CheckVersion(string lastVersion)
        {
            //获取类型
            var globalStore= typeof(GlobalStore);
            //获取属性
            PropertyInfo[]properties= globalStore.GetProperties();
            foreach (var item in properties)
            {
                if (item.Name.Equals("Version"))
                {
                    // The same lookup as the parameterless overload, but the caller's lastVersion
                    // is the baseline.
                    return CompareVersion(item.GetValue("Version").ToString(), lastVersion);
                }
            }

            return false;
        }
        /// <summary>
        /// 平台版本比较
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        private static bool CompareVersion(string version)
        {
            var pfversion = "";
            Logs.LogInfo("客户端版本" + version);
            // Chooses the baseline version from the platform the app is running on.
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                    Logs.Log("OSX Editor");
                    pfversion = "10.7.4";
                    break;
                case RuntimePlatform.WindowsEditor:
                    Logs.Log("Editor");
                    pfversion = "1.5.5.5";
                    break;
                case RuntimePlatform.Android:
                    Logs.Log("Android");
                    pfversion = "1.5.5.5";
                    break;
                case RuntimePlatform.IPhonePlayer:
                    Logs.Log("iOS");
                    pfversion = "10.7.4";
                    break;
                // Other platforms log "Others" and keep the initial pfversion.
                default:
                    Logs.Log("Others");
                    break;
            }

            Logs.LogInfo("比较版本" + pfversion);
            var versions = version.Split('.');
            var pfversions = pfversion.Split('.');
            if (pfversions.Length == versions.Length)
            {
                int k1 = 0;
                int k2 = 0;
                for (int i = 0; i < pfversions.Length; i++)
                {
                    k1 = int.Parse(versions[i]);
                    k2 = int.Parse(pfversions[i]);
                    if (k1 > k2)
                    {
                        Logs.LogInfo("客户端版本符合");
                        return true;
                    }

                    if (k1 < k2)
                    {
                        Logs.LogInfo("客户端版本落后");
                        return false;
                    }
                }

                // Every part matched, so a version equal to the baseline passes.
                return true;
            }

            Logs.LogError("版本号长度不一致");
            return false;
        }

        /// <summary>
        /// Uses the same algorithm as the platform overload, with lastVersion as the baseline.
        /// </summary>
        private static bool CompareVersion(string version, string lastVersion)
        {
            Logs.LogInfo("客户端版本" + version);
            var versions = version.Split('.');
            var pfversions = lastVersion.Split('.');
            if (pfversions.Length == versions.Length)
            {
                int k1 = 0;
                int k2 = 0;
                for (int i = 0; i < pfversions.Length; i++)
                {
                    k1 = int.Parse(versions[i]);
                    k2 = int.Parse(pfversions[i]);
                    if (k1 > k2)
                    {
                        Logs.LogInfo("客户端版本符合");
                        return true;
                    }

                    if (k1 < k2)
                    {
                        Logs.LogInfo("客户端版本落后");
                        return false;
                    }
                }

                return true;
            }

            Logs.LogError("版本号长度不一致");
            return false;
        }
    }
}
