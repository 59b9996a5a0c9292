/*
 * Event payload that shows or hides one kind of border camera.
 */
namespace Ixdelin.Event
{
    /// <summary>
    /// 开关边线摄像机事件数据(OpenOrCloseBorderCamera)。
    /// </summary>
    public class BorderCamEventData : EventData
    {
        public bool isActive;

        public EBorderCamType camType;
    }
}
