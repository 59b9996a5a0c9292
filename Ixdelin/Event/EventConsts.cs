/*
 * Central event-name strings. EventManager keys listeners by exact string, so a constant that
 * differs from a listener's literal reaches nobody, and no error is raised.
 */
namespace Ixdelin.Event
{
    /// <summary>
    /// 事件名常量, 每个值就是它的事件名。
    /// </summary>
    public static class EventConsts
    {
        public const string CarSpeed = "CarSpeed";

        public const string ChangeLightStatus = "ChangeLightStatus";

        public const string FinishStep = "FinishStep";

        public const string HandleFootBrakeActive = "HandleFootBrakeActive";

        public const string HandleLine = "HandleLine";

        /// <summary>
        /// Must stay identical to the literal that ModalMessageController registers, or messages
        /// fired under this name are not recorded.
        /// </summary>
        public const string MoadlMessage = "MoadlMessage";

        public const string ModuleButton = "ModuleButton";

        public const string OtherDeductScore = "OtherDeductScore";

        public const string SpecialPoint = "SpecialPoint";

        public const string SteerChange = "SteerChange";

        public const string StepOver = "StepOver";

        public const string TextToVoice = "TextToVoice";
    }
}
