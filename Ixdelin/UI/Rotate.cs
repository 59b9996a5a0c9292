// 小地图的旋转方式。
namespace Ixdelin.UI
{
    public enum Rotate
    {
        none,
        /// <summary>
        /// Makes MinimapUVCal swap the axes and flip u.
        /// </summary>
        left90
    }
}
