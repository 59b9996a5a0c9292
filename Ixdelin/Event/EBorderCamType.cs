/*
 * Kinds of border camera used by BorderCamEventData; Left is 0.
 */
namespace Ixdelin.Event
{
    /// <summary>
    /// 边线摄像机的种类。
    /// </summary>
    public enum EBorderCamType
    {
        Left,
        Top,
        Subject2Subject3,
        Subject2Subject4
    }
}
