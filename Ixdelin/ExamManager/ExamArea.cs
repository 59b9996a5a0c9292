// 科目二考试区域。名称在运行时有意义：场景里的点位按枚举名查找。
namespace Ixdelin.ExamManager
{
    /// <summary>
    /// None is 0, so ExamStore.area starts as None.
    /// </summary>
    public enum ExamArea
    {
        None,
        Reversing,
        SideParking,
        CurveDriving,
        RightAngleTurn,
        SeveralRamps,
        ZongHeTeach
    }
}
