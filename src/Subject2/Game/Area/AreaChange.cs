/*
 * When the car leaves a trigger tagged Area, this raises an EnterExamArea event carrying the given
 * AreaChange. Its examArea tells AreaManager which exam area to start or finish.
 */
using Ixdelin.ExamManager;
using UnityEngine;

namespace HotFix_Project.Subject2.Game.Area
{
    public class AreaChange : MonoBehaviour
    {
        public ExamArea examArea;

        public void OnTriggerExit(GameObject other,AreaChange areaChange)
        {
            if (other.CompareTag("Area"))
            {
                Ixdelin.Event.EventManager.FireEvent("EnterExamArea",
                    new Ixdelin.Event.EventData
                    {
                        data = areaChange
                    });
            }
        }
    }
}
