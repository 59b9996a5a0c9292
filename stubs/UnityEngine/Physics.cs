// Stand-in for the Unity engine's physics queries and layers (UnityEngine.Physics, Collider, BoxCollider, RaycastHit,
// LayerMask): rays against oriented boxes, filtered by layer mask, nearest hit.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        // Distance along the unit ray to the entry point, or -1 on a miss (a ray starting inside does not hit).
        internal virtual float Intersect(Vector3 origin, Vector3 dir)
        {
            return -1f;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override float Intersect(Vector3 origin, Vector3 dir)
        {
            var inv = Quaternion.Inverse(transform.rotation);
            var o = inv * (origin - transform.position) - center;
            var d = inv * dir;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, hs = { size.x / 2, size.y / 2, size.z / 2 };
            double tMin = double.NegativeInfinity, tMax = double.PositiveInfinity;
            for (var i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-9)
                {
                    if (Math.Abs(os[i]) > hs[i])
                    {
                        return -1f;
                    }
                    continue;
                }
                double t1 = (-hs[i] - os[i]) / ds[i], t2 = (hs[i] - os[i]) / ds[i];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
            }
            return tMin <= tMax && tMin >= 0 ? (float)tMin : -1f;
        }
    }

    public struct RaycastHit
    {
        public Transform transform;
        public Collider collider;
        public float distance;
        public Vector3 point;
    }

    public static class Physics
    {
        // Unity's default mask: every layer but "Ignore Raycast".
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity)
        {
            return Raycast(origin, direction, out hitInfo, maxDistance, ~(1 << 2));
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            var dir = direction.normalized;
            if (dir == Vector3.zero)
            {
                return false;
            }
            var best = float.PositiveInfinity;
            foreach (BoxCollider box in Object.AllOfType(typeof(BoxCollider), true))
            {
                if ((layerMask & (1 << box.gameObject.layer)) == 0)
                {
                    continue;
                }
                var t = box.Intersect(origin, dir);
                if (t >= 0 && t <= maxDistance && t < best)
                {
                    best = t;
                    hitInfo = new RaycastHit { transform = box.transform, collider = box, distance = t, point = origin + dir * t };
                }
            }
            return hitInfo.collider != null;
        }
    }

    public struct LayerMask
    {
        private static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
        };
        private static int nextUserLayer = 8;

        // Built-in names keep Unity's numbers; any other name gets the next user layer on first use, then keeps it.
        public static int NameToLayer(string layerName)
        {
            if (!layers.TryGetValue(layerName, out var layer))
            {
                layer = nextUserLayer++;
                layers[layerName] = layer;
            }
            return layer;
        }
    }
}
