/*
 * Handles the end of a subject-two run. ReadyToStart supplies the car controller, and its top
 * camera is kept for a result screenshot. ExamEnd then, in exam mode, stops the car and engine and
 * captures that camera to show a failed-result box. In any mode it tears down the active area item
 * through AreaManager, including that item's Subject2Base.OnDestroy, guarded by
 * ScoreManager.isFinish. The box's reset action clears score and area state.
 */
using Ixdelin.Component;
using Ixdelin.Entity;
using Ixdelin.Event;
using Ixdelin.Base;
using Ixdelin.ExamManager;
using HotFix_Project.Subject2.Manager;
using HotFix_Project.Util;
using UnityEngine;
using Ixdelin.Util;
using HotFix_Project.Subject2.Game.Area;
using System.Linq;

namespace HotFix_Project.Subject2.Game.Controller
{
    public class ExamEndController
    {
        private Camera _topCamera;

        private void Init()
        {
            EventManager.RegisterEventListener("ExamEnd", OnExamEnd);
            EventManager.RegisterEventListener("ReadyToStart", OnReady);
        }

        private void OnReady(EventData obj)
        {
            // The payload must be the car controller. ReadyToStart has to fire before ExamEnd,
            // otherwise _topCamera is still null when the screenshot is taken.
            RCC_CarControllerV3 carControllerV3 = (RCC_CarControllerV3)obj.data;
            _topCamera = carControllerV3.topCamera;
        }

        private void ResetState()
        {
            ScoreManager.Instance.ResetState();
            AreaManager.Instance.ResetStatus();
        }

        private void OnExamEnd(EventData obj)
        {
            if (ExamStore.check == CheckMode.Exam)
            {
                EventManager.FireEvent("AbsoultStopCar");
                EventManager.FireEvent("KillEngine");
                ScreenShotUtil.Instance.GetShot(_topCamera, ShowFailedResult, 0f);
            }

            Logs.LogInfo("isfinish" + ScoreManager.Instance.isFinish);
            // isFinish makes the teardown one-shot: a later ExamEnd skips destroying, clearing and
            // resetting the area, though the exam-mode screenshot above still runs.
            if (!ScoreManager.Instance.isFinish)
            {
                ScoreManager.Instance.isFinish = true;
                Logs.LogInfo("ondestroy");
                // This is the call that runs the current item's scoring and teardown, for example
                // SideParkingFreeMode.OnDestroy.
                AreaManager.Instance.Subject2Base?.OnDestroy();
                AreaManager.Instance.ClearSubjectBase();
                AreaManager.Instance.ResetArea();
            }
        }

        private void ShowFailedResult(Texture2D texture2D)
        {
            Playback_Settings.Instance.pass = false;
            // Distinct drops repeated deduction messages before they are listed.
            EventManager.FireEvent("ExamMessageBox", new ExamMessageEventData
            {
                head = "考试失败",
                title = "科目二",
                texture = texture2D,
                isPass = false,
                content = ScoreManager.Instance.Messages.Distinct().ToArray(),
                time = "考试时间:" + TimeUtils.GetTimeUseS("subject2"),
                ExitEvent = Utils.BackToSubject2Home,
                ResetEvnt = ResetState
            });
        }

        private void OnDestroy()
        {
            EventManager.RemoveEventListener("ExamEnd", OnExamEnd);
            EventManager.RemoveEventListener("ReadyToStart", OnReady);
        }
    }
}
