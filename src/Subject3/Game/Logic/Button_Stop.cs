/*
 * Turns presses and releases of an on-screen stop button into "HandleFootBrakeActive" events that
 * carry a brake amount. In the scene named "Subject2Menu", a press sends full brake (1) and a
 * release sends 0, both at once. In other scenes the handlers run named coroutines through
 * ILRuntimeWrapper: a press sends 0.2 and then 1 one second later, and a release sends 0 after
 * 0.35 seconds.
 */
using Ixdelin;
using Ixdelin.Component;
using Ixdelin.Controller;
using Ixdelin.Entity;
using Ixdelin.Event;
using Ixdelin.HotFix;
using Ixdelin.UI;
using Ixdelin.Util;
using HotFix_Project.Src.Subject3.Game.Logic.TopRecord;
using HotFix_Project.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace HotFix_Project.Src.Subject3.Game.Logic
{
    public class Button_Stop
    {
        public void OnPointerDown()
        {
            if (GlobalStore.SceneName.Equals("Subject2Menu"))
                EventManager.FireEvent("HandleFootBrakeActive", new EventData() { data = 1f });
            else
            {
                ILRuntimeWrapper.Instance.DoCoroutineHotfix(VirtualOnClickButtonDown(), "VirtualOnClickButtonDown");
                // Stopping any pending release coroutine keeps its late 0 from overriding the
                // brake this new press applies.
                ILRuntimeWrapper.Instance.StopCoroutineHotfix("VirtualOnClickButtonUp");
            }
        }
        public void OnPointerUp()
        {
            if (GlobalStore.SceneName.Equals("Subject2Menu"))
                EventManager.FireEvent("HandleFootBrakeActive", new EventData() { data = 0f });
            else
            {
                // Stopping the press coroutine here means a release within one second of the press
                // never lets the brake reach 1.
                ILRuntimeWrapper.Instance.StopCoroutineHotfix("VirtualOnClickButtonDown");
                ILRuntimeWrapper.Instance.DoCoroutineHotfix(VirtualOnClickButtonUp(), "VirtualOnClickButtonUp");
            }
        }

        IEnumerator VirtualOnClickButtonDown()
        {
            EventManager.FireEvent("HandleFootBrakeActive", new EventData() { data = 0.2f });
            yield return new WaitForSeconds(1f);
            EventManager.FireEvent("HandleFootBrakeActive", new EventData() { data = 1f });
        }

        IEnumerator VirtualOnClickButtonUp()
        {
            yield return new WaitForSeconds(0.35f);
            EventManager.FireEvent("HandleFootBrakeActive", new EventData() { data = 0f });
        }
    }
}
