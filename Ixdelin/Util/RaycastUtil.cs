/*
 * Every method casts one ray and maps the result to a single value, turning a miss into -1 or null
 * so callers need no RaycastHit. Each query comes both with and without a layer mask.
 */
using UnityEngine;

namespace Ixdelin.Util
{
    /// <summary>
    /// Physics.Raycast 的封装。未命中时: 距离为 -1, Transform 和 RayCastInfo 为 null。
    /// </summary>
    public static class RaycastUtil
    {
        /// <summary>
        /// Hit distances are never negative, so -1 can't be mistaken for a hit.
        /// </summary>
        private const float Miss = -1f;

        public static RayCastInfo GetRaycast(Vector3 origin, Vector3 direction, float distance)
        {
            // Without a layerMask, Physics.Raycast tests every layer except Ignore Raycast.
            return Physics.Raycast(origin, direction, out var hit, distance) ? ToInfo(hit) : null;
        }

        public static RayCastInfo GetRaycastWithLayer(Vector3 origin, Vector3 direction, float distance, int layerMask)
        {
            return Physics.Raycast(origin, direction, out var hit, distance, layerMask) ? ToInfo(hit) : null;
        }

        public static float GetRaycastDistance(Vector3 origin, Vector3 direction, float distance)
        {
            return Physics.Raycast(origin, direction, out var hit, distance) ? hit.distance : Miss;
        }

        public static float GetRaycastDistanceWithLayer(Vector3 origin, Vector3 direction, float distance, int layerMask)
        {
            return Physics.Raycast(origin, direction, out var hit, distance, layerMask) ? hit.distance : Miss;
        }

        public static Transform GetRaycastTransform(Vector3 origin, Vector3 direction, float distance)
        {
            return Physics.Raycast(origin, direction, out var hit, distance) ? hit.transform : null;
        }

        public static Transform GetRaycastTransformWithLayer(Vector3 origin, Vector3 direction, float distance, int layerMask)
        {
            return Physics.Raycast(origin, direction, out var hit, distance, layerMask) ? hit.transform : null;
        }

        private static RayCastInfo ToInfo(RaycastHit hit)
        {
            // hit.transform is the attached Rigidbody's Transform when the collider has one,
            // otherwise the collider's own.
            return new RayCastInfo {item = hit.transform, distance = hit.distance};
        }
    }
}
