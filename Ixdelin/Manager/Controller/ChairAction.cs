// 座椅调节动作（"AdjustChair" 事件的数据）。
namespace Ixdelin.Manager.Controller
{
    /// <summary>
    /// Up is 0, the default of an unset ChairAction.
    /// </summary>
    public enum ChairAction
    {
        Up,
        Down,
        Forward,
        Back,
        ChairReset
    }
}
