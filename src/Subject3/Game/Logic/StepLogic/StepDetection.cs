/*
 * Holds checks that exam steps use, reporting through EventManager: "FinishStep" when an action is
 * seen, and "OtherDeductScore" plus "MoadlMessage" when a rule is broken. Some are plain calls
 * made on an input event (looking back, accelerator, gear change, collision). Others are
 * coroutines the caller starts, and these read elapsed times that TimeUtils keeps under names such
 * as "换挡", "空挡", "使用离合" and "开启转向灯". Each check ends the named timer and parses the seconds text
 * it returns, so the caller must have started that timer under the same name.
 * FirstGearTravelDistance stops itself by the name "一挡连续距离", so it must be started under that
 * name.
 */
using HotFix_Project.Src.Subject3.Game.Logic.TopRecord;
using HotFix_Project.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ixdelin;
using ExamManager = Ixdelin.ExamManager;
using Ixdelin.Controller;
using Ixdelin.Event;
using Ixdelin.Component;
using Ixdelin.UI;
using Ixdelin.Util;
using Ixdelin.HotFix;
using Ixdelin.Entity;

namespace HotFix_Project.Src.Subject3.Game.Logic.StepLogic
{
    public class StepDetection
    {
        /// <summary>
        /// Grows by 0.1 for each tick of CumulativeMoreSecondMaxGearTime; nothing in this class
        /// resets it.
        /// </summary>
        public float useMoreSecondGearTime = 0;

        #region 主动停车、制动一侧观两侧
        public void Look_Left_Right(bool isRight)
        {
            // The action text is built from the side; for example, isRight true gives "右回看".
            EventManager.FireEvent("FinishStep", new EventData() { action = (isRight ? "右" : "左") + "回看", data = true });

        }
        #endregion

        #region 单车画圆
        public void AcceleratorPedal(bool pressed)
        {
            // Only a press counts; a release fires nothing.
            if (pressed)
                EventManager.FireEvent("FinishStep", new EventData() { action = "踩油门", data = true });
        }
        #endregion

        #region 加减挡
        public void HandChangeGearSpace(int changeGearTime)
        {
            // Ends the timer started by the previous call and compares the gap with the limit. For
            // example, a limit of 3 and "2.4秒" parses to 2.4 and costs 100. When GetTimeUseS
            // returns null, the check is skipped. Restarting the timer at the end makes each call
            // measure the gap since the one before.
            TimeUtils.End("换挡");
            if (!Subject3Controller.instance.IsEnd && TimeUtils.GetTimeUseS("换挡") != null)
            {
                if (float.Parse(TimeUtils.GetTimeUseS("换挡").Replace("秒", "")) < changeGearTime)
                {
                    EventManager.FireEvent("MoadlMessage", new EventData() { data = "换挡间隔少于" + changeGearTime + "秒，扣100分" });
                    EventManager.FireEvent("OtherDeductScore", new EventData() { action = "换挡间隔少于" + changeGearTime + "秒，扣100分", data = 100 });
                }
            }
            TimeUtils.Start("换挡");

        }
        #endregion

        #region 原地起步加减档
        public void CollisionCar(PracticeMessageEventData practiceMessage = null, string currentPartName = "", float currentScore = -1)
        {
            // Outside exam mode a collision ends the practice run: it deducts 100, fills
            // practiceMessage, shows the end box and stops the car. practiceMessage is used
            // without a null check, so callers on this path must pass one.
            if (ExamManager.Mode.Exam != ExamManager.Subject3Store.mode)
            {
                TimeUtils.End();
                EventManager.FireEvent("OtherDeductScore", new EventData() { action = "车辆发生碰撞损坏", data = 100 });
                //这是练习模式特殊处理
                practiceMessage.title = "练习项目:" + currentPartName;
                // TimeUtils.End() with no name ends the default timer, and the time shown here is
                // read from that timer.
                practiceMessage.time = "练习用时:" + TimeUtils.GetTimeUseS();
                practiceMessage.strs = TopRecords.GetErrorRecord();
                if (currentScore == 100)
                {
                    // The head is set only on a pass; on a fail it keeps whatever the caller put
                    // in it.
                    practiceMessage.head = "练习完成";
                    practiceMessage.isPass = true;
                }
                else
                {
                    practiceMessage.isPass = false;
                }
                {
                    EventManager.FireEvent("PracticeEndMessageBox", practiceMessage);
                }
                EventManager.FireEvent("AbsoultStopCar");

            }
            else
            {
                // In exam mode the run continues; only the deduction and the message are sent.
                EventManager.FireEvent("MoadlMessage", new EventData() { data = "车辆发生碰撞损坏，扣100分" });
                EventManager.FireEvent("OtherDeductScore", new EventData() { action = "车辆发生碰撞损坏", data = 100 });
            }
        }
        #endregion

        #region 一般部位公共验证，空挡时间
        public IEnumerator INullGearTime(int NullGearTime = 0)
        {
            WaitForSeconds delay = new WaitForSeconds(1);
            while (true)
            {
                if (Subject3Controller.instance.IsEnd)
                    break;
                // The first check runs at once, before any wait, then once a second. With the
                // default limit of 0, any whole second above 0, such as "1秒", deducts 100 and ends
                // the coroutine.
                TimeUtils.End("空挡");
                if (int.Parse(TimeUtils.GetTimeUseS("空挡").Replace("秒", "")) > NullGearTime)
                {
                    EventManager.FireEvent("OtherDeductScore", new EventData() { action = "空挡滑行，扣100分", data = 100 });
                    EventManager.FireEvent("MoadlMessage", new EventData() { data = "空档滑行，扣100分" });
                    break;
                }
                yield return delay;
            }

        }
        #endregion

        #region 一般部位公共验证，离合器最大使用时间
        public IEnumerator IClutchMaxTime(int ClutchMaxTime)
        {
            WaitForSeconds delay = new WaitForSeconds(1);
            while (true)
            {
                // The timer is ended before IsEnd is read, and at most one deduction is made
                // before the loop breaks.
                TimeUtils.End("使用离合");
                if (Subject3Controller.instance.IsEnd)
                    break;
                //判断是否超过最大使用离合时间
                if (int.Parse(TimeUtils.GetTimeUseS("使用离合").Replace("秒", "")) > ClutchMaxTime)
                {
                    EventManager.FireEvent("OtherDeductScore", new EventData() { action = "离合器连续使用时间超过" + ClutchMaxTime + "秒，扣100分", data = 100 });
                    EventManager.FireEvent("MoadlMessage", new EventData() { data = "离合器连续使用时间超过" + ClutchMaxTime + "秒，扣100分" });

                    break;
                }
                yield return delay;
            }
        }
        #endregion

        #region 一般部位公共验证，开启转向灯超时
        /// <summary>
        /// The end of the exam is read on every check, so once it has ended the coroutine no longer
        /// deducts, and it runs until stopped by name. The first check comes after one second.
        /// </summary>
        public IEnumerator ITurnLightOpenMaxTime(int TurnLightOpenMaxTime, bool IsEnd)
        {
            WaitForSeconds delay = new WaitForSeconds(1);
            while (true)
            {
                yield return delay;
                TimeUtils.End("开启转向灯");
                // Once the deduction fires, the break ends the coroutine, so it costs points at
                // most once per start.
                if (int.Parse(TimeUtils.GetTimeUseS("开启转向灯").Replace("秒", "")) > TurnLightOpenMaxTime && !Subject3Controller.instance.IsEnd)
                {
                    EventManager.FireEvent("OtherDeductScore", new EventData() { action = "转向灯连续开启时间超过" + TurnLightOpenMaxTime + "秒，扣100分", data = 100 });
                    EventManager.FireEvent("MoadlMessage", new EventData() { data = "转向灯连续开启时间超过" + TurnLightOpenMaxTime + "秒，扣100分" });
                    break;
                }
            }
        }
        #endregion

        #region 检查一挡距离
        public IEnumerator FirstGearTravelDistance()
        {
            float distance = 0;
            // Distance is counted from the car's position at the moment the coroutine starts,
            // summing straight-line steps sampled every 0.25 seconds.
            Vector3 lastPos = Subject3Controller.instance.Car.transform.position;
            WaitForSeconds delay = new WaitForSeconds(0.25f);
            while (true)
            {
                //大于50m   
                if (distance > 55)
                {
                    EventManager.FireEvent("OtherDeductScore", new EventData() { action = "行驶中连续使用一挡距离超过50m，扣100分", data = 100 });
                    EventManager.FireEvent("MoadlMessage", new EventData() { data = "行驶中连续使用一挡距离超过50m，扣100分" });
                    Ixdelin.HotFix.ILRuntimeWrapper.Instance.StopCoroutineHotfix("一挡连续距离");
                }
                else
                {
                    distance += Vector3.Distance(lastPos, Subject3Controller.instance.Car.transform.position);
                    lastPos = Subject3Controller.instance.Car.transform.position;

                }
                yield return delay;
            }
        }
        #endregion

        #region 超速检测 使用次高档时间
        public IEnumerator CumulativeMoreSecondMaxGearTime()
        {
            WaitForSeconds delay = new WaitForSeconds(0.1f);
            while (true)
            {
                // The 0.1 added matches the wait, so the field tracks roughly how many seconds
                // this has run. A wait that lasts longer than 0.1 seconds still adds only 0.1.
                useMoreSecondGearTime += 0.1f;
                yield return delay;
            }
        }
        #endregion
    }
}
