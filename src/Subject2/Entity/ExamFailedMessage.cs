/*
 * Penalty texts shown to the learner. Each text states its own deduction, one hundred or ten
 * points, but callers pass the amount separately, as in ReduceScore(NotDrivingOnFixedRoute, 100),
 * so the text and the number must be kept in step by hand.
 */
namespace HotFix_Project.Subject2.Entity
{
    public class ExamFailedMessage
    {
        /// <summary>
        /// AreaManager uses this one in two cases: entering the wrong area in single-area teach
        /// practice, and re-entering an area during an exam.
        /// </summary>
        public const string NotDrivingOnFixedRoute = "未按照规定的路线行驶,扣一百分";

        public const string StopMidWay = "中途停车,扣一百分";
        
        public const string PushDeathLine = "汽车压到实线,扣一百分";

        public const string PushWall = "汽车发生碰撞损坏,扣一百分";

        public const string CarOutOfLine = "车身出线,扣一百分";

        public const string PushCutLine = "汽车压到库位边线,扣一百分";

        public const string NotFullyIntoTheGarage = "未完全停入车库,扣一百分";

        public const string NotOpenLeftTurnLightOnStart = "起步未打左转向灯,扣十分";
        
        public const string NotOpenTurnLight = "未打转向灯,扣十分";
        
        public const string NotOpenRTurnLight = "倒车未打右转向灯,扣十分";

        public const string OpenTurnLightLess = "打转向灯不足三秒钟,扣十分";
        
        public const string NotReachedControlLine = "汽车前保险杠未停到控制线,扣一百分";
        
        public const string NearedControlLine = "前保险杠距离停车线前后不超过50厘米,扣十分";
        
        public const string CarSlidingBackwards = "车辆向后溜车,扣十分";
        
        public const string CarSlidingBackwardsMoreThan = "车辆向后溜车超过30厘米,扣一百分";
        
        public const string NotStopOnFixedPoint = "未定点停车,扣一百分";
        
        public const string RightFrontWheelFarAway = "右前轮距边缘线30厘米以上,扣十分";

        public const string NotFinishInTime = "在规定时间内未完成,扣一百分";
    }
    
}
