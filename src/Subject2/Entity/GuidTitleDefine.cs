/*
 * Step titles for the guided manoeuvres, grouped by area: curve driving, reversing into the
 * garage, side parking, right-angle turn and ramps. Only constants are declared here, so nothing
 * holds state.
 */
using Ixdelin.Component;

namespace HotFix_Project.Subject2.Entity
{
    public class GuidTitleDefine
    {
        public const string CurveDrivingAdjustCar = "调整车身";

        public const string CurveDrivingTurnLeft = "向左转";

        public const string CurveDrivingTurnFront = "回正";

        public const string CurveDrivingTurnRight = "向右转";

        public const string CurveDrivingLeave = "离开曲线区域";
        //=========================
        
        public const string ReversingAdjustRightLine = "贴左边线行驶";

        public const string ReversingStopRightLine = "停车到右边线上";

        public const string ReversingFirst = "开始倒车";

        public const string ReversingLightRightFront = "高亮库右前点";

        public const string ReversingLightRightRearFirst = "高亮库右后点";

        public const string ReversingStopFirst = "停车到库中";

        public const string ReversingOutFirst = "第一次出库";

        public const string ReversingStopLeftLine = "停到左边线上";

        public const string ReversingSecond = "再次倒车";

        public const string ReversingLightLeftFront = "高亮左前点";

        public const string ReversingLightRightRearSecond = "高亮右后点";

        public const string ReversingStopSecond = "再次入库";

        public const string ReversingOutSecond = "再次出库";

        public const string ReversingLeave = "驶出考试区域";
        //=========================
        
        public const string SideParkingAdjustRightLine = "向右调整方向盘";

        /// <summary>
        /// This has the same text as ReversingStopRightLine, and several other titles repeat across
        /// groups. Comparing titles by value therefore cannot tell which area a step belongs to.
        /// </summary>
        public const string SideParkingStopRightLine = "停车到右边线上";

        public const string SideParkingReversing = "开始倒车";

        public const string SideParkingTurnFront = "回正";
        
        public const string SideParkingTurnLeft = "向左打满";

        public const string SideParkingStopCar = "停车";

        public const string SideParkingOut = "出库";
        
        public const string SideParkingTurnRight = "向右打一圈";
        //=========================

        public const string RightAngleTurnTurnRight = "向右调整方向盘";

        public const string RightAngleTurnTurnLeft = "左转";

        public const string RightAngleTurnTurnFront = "回正";
        //=========================
        
        public const string SeveralRampsTurnRight = "向右调整方向盘";
        
        public const string SeveralRampsStopCar = "观察左后视镜";
        
        public const string SeveralRampsStart = "起步";
    }
}
