/*
 * Turns contacts between car parts and painted lines into penalty events. Line kinds are told
 * apart by tag, or by the BorderLine layer. The current area from AreaManager decides which event
 * fires and whether one fires at all. Payloads carry either the car part's name or the line's
 * name.
 */
using Ixdelin.Event;
using Ixdelin.ExamManager;
using HotFix_Project.Subject2.Entity;
using HotFix_Project.Subject2.Game.Area;
using HotFix_Project.Util;
using UnityEngine;

namespace HotFix_Project.Subject2.Game.Controller
{
    public class LineTriggerController
    {
        public void OnTriggerEnter(GameObject self, GameObject other)
        {
            // Solid lines count only inside an area. Curve driving reports them as PushCurveLine,
            // and every other area as PushDeathLine.
            if (other.CompareTag("DeathLine"))
            {
                if (AreaManager.Instance.ExamArea == ExamArea.None)
                {
                    return;
                }
                if (AreaManager.Instance.ExamArea == ExamArea.CurveDriving)
                {
                    EventManager.FireEvent("PushCurveLine",
                        new EventData
                        {
                            data = self.name
                        });
                }
                else
                {
                    EventManager.FireEvent("PushDeathLine",
                        new EventData
                        {
                            data = self.name
                        });
                }
            }
            else if (other.CompareTag("CutLine"))
            {
                // Garage edge lines fire this event whatever the current area, even None.
                EventManager.FireEvent("PushCutLine",
                    new EventData
                    {
                        data = self.name
                    });
            }
            else if (other.layer == LayerMask.NameToLayer("BorderLine"))
            {
                // Border lines are penalised only on the ramps, where they are reported the same
                // way as a solid line.
                if (AreaManager.Instance.ExamArea == ExamArea.SeveralRamps)
                {
                    EventManager.FireEvent("PushDeathLine",
                        new EventData
                        {
                            data = self.name
                        });
                }
            }
        }

        public void OnLineTrigger(GameObject other)
        {
            // PushLine contact is reported as a true or false state, set here and cleared in
            // OnLineTriggerExit.
            if (other.CompareTag("PushLine"))
            {
                EventManager.FireEvent("PushBorderLine",
                    new EventData
                    {
                        data = true
                    });
            }

            // Only the two garage areas treat a solid line here as the car body leaving the lines.
            // The payload is the line's name, not the car part's.
            if (AreaManager.Instance.ExamArea == ExamArea.Reversing || AreaManager.Instance.ExamArea == ExamArea.SideParking)
            {
                if (other.CompareTag("DeathLine"))
                {
                    Logs.LogInfo("车身出线........");
                    EventManager.FireEvent("CarBodyOutOfLine", new EventData
                    {
                        data = other.name
                    });
                }
            }
        }

        public void OnLineTriggerExit(GameObject other)
        {
            if (other.CompareTag("PushLine"))
            {
                EventManager.FireEvent("PushBorderLine",
                    new EventData
                    {
                        data = false
                    });
            }
        }
    }
}
