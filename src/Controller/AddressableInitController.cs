/*
 * Runs the loading screen for a scene. It loads a queue of Addressable names one after another
 * while a separate per-frame counter fills the slider, and it finishes only when both are done. On
 * the new version, Init builds the queue, subscribes OnUpdate and calls Initialize, which starts
 * ChangePercent; on the old version it only hands GetInitQueue to the bridge. ChangePercent and
 * OnUpdate each set their own flag and call CheckFinish, so whichever finishes second ends
 * loading: it fires OnInitFinish, may load a replay file and fire OnReplayReady, and then calls
 * Fire.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ixdelin.Base;
using HotFix_Project.Util;
using Ixdelin.Bridge;
using Ixdelin.Controller;
using Ixdelin.Entity;
using Ixdelin.ExamManager;
using Ixdelin.Playback;
using Ixdelin.Tasks;
using Ixdelin.Times;
using Ixdelin.Util;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using Logs = HotFix_Project.Util.Logs;

namespace HotFix_Project.Controller
{
    public class AddressableInitController
    {
        
        /// <summary>
        /// Multiplied by _minNum to give the per-frame gain of the fake progress; with the defaults
        /// each frame adds 5 × 0.0003 = 0.0015.
        /// </summary>
        public float speed = 5f;

        private float _sum;


        /// <summary>
        /// Names still waiting to be instantiated; ChangePercent dequeues from it, so it is empty
        /// once real loading ends.
        /// </summary>
        private Queue<string> initList;
        private List<AsyncOperationHandle> abCache = new List<AsyncOperationHandle>();
        /// <summary>
        /// Queue size taken in Init; zero makes OnUpdate close the panel itself instead of going
        /// through CheckFinish.
        /// </summary>
        private int _counts;
        /// <summary>
        /// CheckFinish multiplies this by 10 when real loading ends first, giving 5 × 0.003 = 0.015
        /// per frame, so a bar starting from 0 fills in about 67 frames instead of about 667.
        /// </summary>
        private float _minNum = 0.0003f;
        private bool _trueProgressFinished;
        private bool _startLoaded;
        private bool _fakeProgressFinished;

        public void Init()
        {
            if (HotFixUtils.CheckVersion())
            {
                Logs.Log("新版本加载");
                GetInitList();
                abCache = new List<AsyncOperationHandle>();
                GlobalStore.IsBackMenu = true;

                //添加资源包到队列（队列个数为进度条增加的次数）
                if (initList == null || initList.Count <= 0)
                    Logs.LogError("缺少需要加载的包名");
                // An empty queue is only logged above; _counts then stays 0 and loading carries
                // on.
                if (initList != null)
                {
                    _counts = initList.Count;
                    Logs.LogInfo($"count {_counts}");
                }
                
                // Subscribed before Initialize sets _startLoaded, but OnUpdate ignores frames
                // until that flag is set.
                Singleton<TimeManager>.Instance.onUpdate += OnUpdate;

                Initialize();
            }
            else
            {
                Logs.Log("旧版本加载");
                // The bridge calls GetInitQueue when it needs the names; no progress logic here
                // runs on this path.
                AddressInitBridge.GetInitQueue = GetInitQueue;
            }
        }

        /// <summary>
        /// Same queue as GetInitList, except that live subject3 always adds "科三汽车" and never
        /// "TeachCar". A new queue is built on each call, and it is empty when not replaying and
        /// subjectName is neither "subject2" nor "subject3".
        /// </summary>
        public Queue<string> GetInitQueue()
        {
            Queue<string> queue = new Queue<string>();

            if (ReplayStore.IsReplay)
            {
                if (ReplayStore.Subject == Subject.Subject2)
                {
                    queue.Enqueue("subject2");
                    queue.Enqueue("car");
                }
                else
                {
                    queue.Enqueue(Subject3Store.ExamRoom);
                    queue.Enqueue("科三汽车");
                }
            }

            if (ReplayStore.IsReplay == false && Playback_Settings.Instance.subjectName == "subject3")
            {
                queue.Enqueue(Subject3Store.ExamRoom);
                queue.Enqueue("科三汽车");
            }

            if (ReplayStore.IsReplay == false && Playback_Settings.Instance.subjectName == "subject2")
            {
                queue.Enqueue("subject2");
                queue.Enqueue("car");
            }

            return queue;
        }

        private void Initialize()
        {
            Singleton<AddressInitController>.Instance.SetSliderValue(0);
            _sum = 0;
            //防止双指操作导致问题
            Input.multiTouchEnabled = false;

            // ChangePercent runs as a task and loads the queue one name at a time.
            Singleton<TaskManager>.Instance.AddTask(ChangePercent(), null, false, true);
            _startLoaded = true;

            // In exam-teach mode on Subject3Menu the replay file is fetched early, so CheckFinish
            // can use it without loading it again.
            if (ExamStore.check == CheckMode.ExamTeach &&
                GlobalStore.SceneName.Equals("Subject3Menu"))
            {
                // The asset name is the exam room name plus the automatic- or manual-gear suffix,
                // chosen by the user's gear setting.
                bool autoTag = Global_Setting.Instance.userGearAutoType;
                string reportName = Subject3Store.ExamRoom;
                if (autoTag)
                {
                    reportName = reportName + "自动挡";
                }
                else
                {
                    reportName = reportName + "手动挡";
                }

                Logs.LogInfo("reportName " + reportName);
                var asyncOperation = AddressableUtil.LoadAssetAsync<TextAsset>(reportName);
                // On a null result nothing is stored, so CheckFinish later loads the same asset
                // again.
                asyncOperation.Completed += handle =>
                {
                    if (handle.Result == null)
                    {
                        Logs.LogError("未找到的录像文件");
                        AddressableUtil.Release(asyncOperation);
                        return;
                    }

                    FSPManager.instance.fspStatus = JsonConvert.DeserializeObject<FSPData>(handle.Result.text);
                    AddressableUtil.Release(asyncOperation);
                };
            }
        }

        private void OnUpdate(float t)
        {
            if (_fakeProgressFinished == false && _startLoaded)
            {
                // The step ignores the frame time t, so the fake bar's length is counted in
                // frames: about 666 frames at the default step.
                _sum += speed * _minNum;
                //假设的进度加载不能超过1
                _sum = Mathf.Clamp01(_sum);
                // Fires once _sum is within 0.001 of 1; it runs only once because the flag blocks
                // later frames.
                if (Math.Abs(_sum - 1) < 0.001f)
                {
                    _fakeProgressFinished = true;
                    // This branch closes the panel directly without CheckFinish, so neither
                    // OnInitFinish nor StartEngine is fired.
                    if (_counts <= 0)
                    {
                        Logs.LogInfo("关闭1111");
                        Input.multiTouchEnabled = true;
                        Singleton<AddressInitController>.Instance.SetPanelActive(false);
                    }
                    else
                    {
                        CheckFinish();
                    }
                }

                // Runs on the finishing frame too, so the slider ends at 1.
                Singleton<AddressInitController>.Instance.SetSliderValue(_sum);
            }
        }


        private IEnumerator ChangePercent()   //迭代器用于进度条进度加载
        {
            // Loads strictly in order: the next name is not started until the previous handle
            // completes.
            while (initList.Count > 0)
            {
                string abName = initList.Dequeue();
                var handle = AddressableUtil.InstantiateAsync(abName);
                abCache.Add(handle);

                yield return handle;
                Logs.LogInfo("加载完" + abName);
            }

            // Reached after the last yield; with an empty queue it is reached at once.
            _trueProgressFinished = true;
            CheckFinish();
        }

      
        /// <summary>
        /// Replay takes precedence, because the subjectName checks apply only when not replaying;
        /// live subject3 exam-teach mode loads "TeachCar" in place of "科三汽车".
        /// </summary>
        private void GetInitList()
        {
            initList = new Queue<string>();
            //装载录像，回放场景
            if (ReplayStore.IsReplay)
            {
                if (ReplayStore.Subject == Subject.Subject2)
                {
                    initList.Enqueue("subject2");
                    initList.Enqueue("car");
                }
                else
                {
                    initList.Enqueue(Subject3Store.ExamRoom);
                    initList.Enqueue("科三汽车");
                }
            }

            if (ReplayStore.IsReplay == false && Playback_Settings.Instance.subjectName == "subject3")
            {
                initList.Enqueue(Subject3Store.ExamRoom);
                //装载录像
                if (ExamStore.check == CheckMode.ExamTeach)
                    initList.Enqueue("TeachCar");
                else
                    initList.Enqueue("科三汽车");
            }

            if (ReplayStore.IsReplay == false && Playback_Settings.Instance.subjectName == "subject2")
            {
                initList.Enqueue("subject2");
                initList.Enqueue("car");
            }
        }

        //定义加载完成：1.伪标记（动画）完成 2. 加载资源包完成 ,此方法用于动画完成和加载资源包完成的前后判断
        private void CheckFinish()
        {
            // Real loading has finished while the bar is still moving, so the bar is sped up
            // tenfold. ChangePercent calls this once per load, so the factor grows only once.
            if (_trueProgressFinished && _fakeProgressFinished == false)
            {
                _minNum = 10 * _minNum;
            }

            // Reached by whichever of ChangePercent or OnUpdate finishes second; the earlier call
            // passes both checks with no effect.
            if (_trueProgressFinished && _fakeProgressFinished)
            {
                if (HotFixUtils.CheckVersion())
                {
                    GameObject go = GameObject.FindGameObjectWithTag("DashBoard");
                    if (go)
                    {
                        go.transform.GetChild(0).gameObject.SetActive(true);
                    }
                }
                Ixdelin.Event.EventManager.FireEvent("OnInitFinish", null);

                if (ExamStore.check == CheckMode.ExamTeach &&
                    GlobalStore.SceneName.Equals("Subject3Menu"))
                {
                    // Non-null means Initialize already parsed the replay file, so it is used
                    // without loading it again.
                    if (FSPManager.instance.fspStatus != null)
                    {
                        //等待1～2帧，确保所有资源准备完成，再执行回访
                        Singleton<TaskManager>.Instance.WaitFrameTodo(() =>
                        {
                            Ixdelin.Event.EventManager.FireEvent("OnReplayReady", null);
                            Fire();
                        }, true);
                    }
                    else
                    {
                        // Otherwise the file is loaded here with the same name rule as in
                        // Initialize; OnReplayReady and Fire follow only when it parses, and on a
                        // null result only an error is logged and Fire is not reached.
                        bool autoTag = Global_Setting.Instance.userGearAutoType;
                        string reportName = Subject3Store.ExamRoom;
                        if (autoTag)
                        {
                            reportName = reportName + "自动挡";
                        }
                        else
                        {
                            reportName = reportName + "手动挡";
                        }

                        Logs.LogInfo("reportName " + reportName);
                        var asyncOperation = AddressableUtil.LoadAssetAsync<TextAsset>(reportName);
                        asyncOperation.Completed += (handle) =>
                        {
                            if (handle.Result == null)
                            {
                                Logs.LogError("未找到的录像文件");
                                AddressableUtil.Release(asyncOperation);
                                return;
                            }

                            FSPManager.instance.fspStatus = JsonConvert.DeserializeObject<FSPData>(handle.Result.text);
                            Ixdelin.Event.EventManager.FireEvent("OnReplayReady", null);
                            Fire();
                            AddressableUtil.Release(asyncOperation);
                        };
                    }
                }
                else
                {
                    Fire();
                }
            }
        }

        /// <summary>
        /// After a one-second task tagged "InitFinish", it restores the multitouch that Initialize
        /// disabled, hides the panel and fires StartEngine.
        /// </summary>
        private void Fire()
        {
            //延后1秒
            Singleton<TaskManager>.Instance.WaitTimeTodo(1f, () =>
            {
                Input.multiTouchEnabled = true;
                Singleton<AddressInitController>.Instance.SetPanelActive(false);
                Logs.LogInfo("点火");
                Ixdelin.Event.EventManager.FireEvent("StartEngine", null);
            }, "InitFinish", false);
        }

        /// <summary>
        /// Undoes the OnUpdate subscription made in the new-version branch of Init.
        /// </summary>
        private void OnDisable()
        {
            Singleton<TimeManager>.Instance.onUpdate -= OnUpdate;
        }

        /// <summary>
        /// Releases every handle ChangePercent instantiated.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var handle in abCache)
            {
                AddressableUtil.Release(handle);
            }
        }
    }
}
