// 小地图坐标：zeroPoint 是地图 (0,0) 处的世界点，relativePoint 是地图 (1,1) 处的世界点，
// 由车的世界坐标（x、z）算出它在小地图上的 uv；rotate 为 left90 时地图向左旋转 90 度。
using UnityEngine;

namespace Ixdelin.UI
{
    public class MinimapUVCal : MonoBehaviour
    {
        public Transform car;
        public Transform zeroPoint;
        public Transform relativePoint;
        public Rotate rotate;

        /// <summary>
        /// 车在小地图上的位置（0..1）。
        /// </summary>
        public float u;
        public float v;

        private bool _inited;

        /// <summary>
        /// Needs car, zeroPoint and relativePoint to be set; Update only recalculates after Init.
        /// </summary>
        public void Init()
        {
            _inited = true;
            Calculate();
        }

        private void Update()
        {
            if (_inited && car)
            {
                Calculate();
            }
        }

        private void Calculate()
        {
            Vector3 size = relativePoint.position - zeroPoint.position;
            Vector3 offset = car.position - zeroPoint.position;
            // Each axis gives its own fraction: zero at (0,_,0), relative at (200,_,100) and car
            // at (50,_,25) give x=0.25, y=0.25. A car outside the rectangle gives values beyond
            // 0..1, and equal x or z in the two points gives infinity or NaN.
            float x = offset.x / size.x;
            float y = offset.z / size.z;
            if (rotate == Rotate.left90)
            {
                // E.g. x=0.25, y=0.1 gives u=0.9, v=0.25.
                u = 1 - y;
                v = x;
            }
            else
            {
                u = x;
                v = y;
            }
        }
    }
}
