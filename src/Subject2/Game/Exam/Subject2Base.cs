/*
 * Base for subject-two items: setup, unhook and teardown hooks, plus the 0.5-second blink
 * interval.
 */
namespace HotFix_Project.Subject2.Game.Exam
{
    public abstract class Subject2Base
    {
        protected readonly float highLightSpeed = 0.5f;
        public abstract void Init();
        public abstract void RemoveListener();
        public abstract void OnDestroy();
        protected Subject2Base() { }
    }
}
