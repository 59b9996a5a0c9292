/*
 * Base class for exam step handlers. It fetches the current bridge from the controller singleton,
 * speaks the step's opening texts in order and registers the end-of-speech and project-end
 * listeners. BaseRegister is the entry point: it speaks first, then calls the virtual Register
 * either at once or after the bridge's delay. Subclasses override Register and Remove and call the
 * base versions, so the shared listeners are added and removed in pairs. The two index fields walk
 * the bridge's text arrays across calls and are reset only on ProjectEnd.
 */
using System;
using UnityEngine;
using Ixdelin.Base;
using Ixdelin.Controller;
using Ixdelin.Event;
using Ixdelin.HotFix;
using Ixdelin.Tasks;
using Ixdelin.Util;
using Newtonsoft.Json;
using UnityEngine.Events;
using Mode = Ixdelin.ExamManager.Mode;

namespace HotFix_Project.Src.Subject3.Game.Step
{
    public class Subject3BaseStep
    {
        /// <summary>
        /// Index of the next entry in bridge.readTexts; it goes back to zero only through End.
        /// </summary>
        private int startIndex = 0;
        private int endIndex = 0;
        /// <summary>
        /// Limits EndSpeak to at most one spoken closing text per Register call.
        /// </summary>
        private bool endSpeakLock;

        private string endSpeakText;

        public UnityAction speakCallBack;

        public BaseHotfixBridge bridge;
        public Subject3ControllerBridge subject3Instance;

        public Subject3BaseStep()
        {
            subject3Instance = Subject3ControllerBridge.Instance;
            bridge = subject3Instance.baseHotfixBridge;
            endSpeakLock = true;
        }

        public void ReadingText()
        {
            // Read again on every call, so the text comes from whichever bridge is current now
            // rather than the one set at construction.
            subject3Instance = Subject3ControllerBridge.Instance;
            bridge = subject3Instance.baseHotfixBridge;
            // Walks the array and then stays on the last entry. With two texts, successive calls
            // read entries 0, 1, 1, 1, so the array needs at least one entry.
            if (startIndex < bridge.readTexts.Length)
            {
                bridge.readText = bridge.readTexts[startIndex++];
            }
            else
            {
                bridge.readText = bridge.readTexts[startIndex - 1];
            }
            // An empty string, null or a lone backslash counts as a silent entry, and nothing is
            // spoken.
            if (bridge.readText == "" || bridge.readText == null || bridge.readText == "\\") { }
            else
                EventManager.FireEvent("TextToVoice", new TtsEventData()
                {
                    data = bridge.readText,
                    OnSpeakComplete = speakCallBack
                });
        }

        public virtual void BaseRegister()
        {
            subject3Instance = Subject3ControllerBridge.Instance;
            bridge = subject3Instance.baseHotfixBridge;
            ReadingText();
            // A nonzero delay postpones Register, and so all listener registration, until the task
            // manager runs it. The opening text is still spoken immediately.
            if (bridge.delayed != 0)
            {
                TaskManager.Instance.WaitTimeTodo(bridge.delayed, Register);
            }
            else
            {
                Register();
            }
        }

        public virtual void Register()
        {
            subject3Instance.Crossing = false;
            endSpeakLock = true;
            // 这里解决场地穿帮问题
            TaskManager.Instance.WaitTimeTodo(3, () => { subject3Instance.IsInitState = false; }, true);
            // InitConfig runs before the listeners are attached, so subclass configuration is
            // ready when the first event arrives.
            InitConfig();
            EventManager.RegisterEventListener("EndSpeak", EndSpeak);
            EventManager.RegisterEventListener("ProjectEnd", End);
        }

        public T BaseInitConfig<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public virtual void Remove()
        {
            // Restores the global config defaults before the listeners are detached.
            Subject3Controller.instance.config.globalConfig.Init();
            EventManager.RemoveEventListener("EndSpeak", EndSpeak);
            EventManager.RemoveEventListener("ProjectEnd", End);
        }

        public virtual void InitConfig()
        {
        }

        private void End(EventData data)
        {
            // Resetting both indexes here makes the next project start from the first opening and
            // closing texts.
            startIndex = 0;
            endIndex = 0;
            endSpeakText = null;
        }

        public virtual void EndSpeak(EventData data)
        {
            // No closing text is spoken for 驾考路线二.
            if (endSpeakLock && Subject3Controller.instance.currentProject != Exam3Project.驾考路线二)
            {
                // Same clamped walk as ReadingText, applied to bridge.endSpeakTexts.
                if (endIndex < bridge.endSpeakTexts.Length)
                {
                    endSpeakText = bridge.endSpeakTexts[endIndex++];
                }
                else
                {
                    endSpeakText = bridge.endSpeakTexts[endIndex - 1];
                }
                // Null or the literal string "null" leaves the lock open, so the next EndSpeak
                // call moves on to the following entry.
                if (endSpeakText != null && endSpeakText != "null")
                {
                    endSpeakLock = false;
                    if (RCC_Settings.Instance.useAutomaticGear)
                    {
                        // With automatic gears, "加减档" is replaced by "直线行驶" before the text is
                        // spoken.
                        endSpeakText = endSpeakText.Replace("加减档", "直线行驶");
                    }


                    EventManager.FireEvent("TextToVoice", new TtsEventData()
                    {
                        data = endSpeakText
                    });
                }
            }
        }

        public virtual void Start()
        {
        }


        public virtual void OnDestroy()
        {
        }
    }
}
