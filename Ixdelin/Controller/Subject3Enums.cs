/*
 * Enumerations for subject three: turn signal, exam project, lane, road, direction, wheel and
 * ramp-check component.
 */
namespace Ixdelin.Controller
{
    /// <summary>
    /// 转向灯
    /// </summary>
    public enum CarTurnLight
    {
        /// <summary>
        /// Null is 0, so an unset CarTurnLight means no signal.
        /// </summary>
        Null,
        Left,
        Right
    }

    /// <summary>
    /// 科目三考试项目
    /// </summary>
    public enum Exam3Project
    {
        /// <summary>
        /// Members take implicit values from 0 upward, so inserting or reordering one renumbers
        /// every later member.
        /// </summary>
        未定义 = 0,
        上车准备,
        起步,
        掉头,
        会车,
        直线行驶,
        变更车道,
        超车,
        路口左转,
        路口直行,
        路口右转,
        人行横道,
        学校区域,
        靠边停车,
        公共汽车站,
        加减档,
        模拟考场,
        驾考路线二,
        Exam3Project_1,
        Exam3Project_2,
        Exam3Project_3,
        Exam3Project_4,
        Exam3Project_5,
        Exam3Project_6,
        Exam3Project_7,
        Exam3Project_8,
        Exam3Project_9,
        Exam3Project_10,
        Exam3Project_11,
        Exam3Project_12,
        Exam3Project_13,
        Exam3Project_14,
        Exam3Project_15,
        Exam3Project_16,
        Exam3Project_17,
        Exam3Project_18,
        Exam3Project_19,
        Exam3Project_20
    }

    /// <summary>
    /// 车道（车轮压到的车道板）；Null 表示四轮不在同一车道
    /// </summary>
    public enum RoadLine
    {
        /// <summary>
        /// Being 0, Null is also what an unset RoadLine holds.
        /// </summary>
        Null,
        DefaultLine,
        First,
        Second,
        Fourth,
        FrontLeft,
        FrontRight,
        FrontRightToLeft,
        FrontRightToRight,
        ThroughLane,
        PitStop,
        Right,
        Road,
        最外车道1,
        最外车道2
    }

    /// <summary>
    /// 道路
    /// </summary>
    public enum RoadName
    {
        /// <summary>
        /// MainRoad is 0, the default for an unset RoadName.
        /// </summary>
        MainRoad,
        SideRoad
    }

    /// <summary>
    /// 行驶方向
    /// </summary>
    public enum DirectionType
    {
        Up,
        Down,
        Left,
        Right
    }

    /// <summary>
    /// 车轮
    /// </summary>
    public enum CarWheelType
    {
        /// <summary>
        /// Declared order gives FL 0, FR 1, RL 2 and RR 3.
        /// </summary>
        FL,
        FR,
        RL,
        RR
    }

    /// <summary>
    /// 坡道检测用的车辆部件
    /// </summary>
    public enum CarComponentType
    {
        frontWheel,
        backWheel
    }
}
