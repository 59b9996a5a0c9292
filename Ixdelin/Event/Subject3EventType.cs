/*
 * Subject-three event names taken via nameof. Renaming a member changes the string that both
 * firing and listening code use.
 */
namespace Ixdelin.Event
{
    /// <summary>
    /// 科目三的事件名(以 nameof 取名字使用)。
    /// </summary>
    public enum Subject3EventType
    {
        AcceleratorPedal,
        BorderCollision,
        CarSpeed,
        ChangeAutoGear,
        ChangeLightStatus,
        ChechRoadLineWheel,
        ClutchActive,
        CollisionCar,
        Crimping,
        HandChangeGear,
        HandleRoadLineWheel,
        OtherDeductScore,
        SteerChange,
        Whistle
    }
}
