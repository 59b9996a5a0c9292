// Stand-in for the Unity engine's Camera, Rigidbody, Texture2D and TextAsset (UnityEngine) and UnityEngine.UI.Text.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float aspect = 16f / 9f;

        // Perspective projection from the camera's transform: (0,0) bottom left, (1,1) top right, z = distance ahead.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var tanHalf = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            return new Vector3(0.5f + p.x / (p.z * tanHalf * aspect) / 2, 0.5f + p.y / (p.z * tanHalf) / 2, p.z);
        }
    }

    public class Rigidbody : Component
    {
        public float drag;
    }

    // A blank image of the given size.
    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            name = "";
        }

        public int width { get; }
        public int height { get; }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
            name = "";
        }

        public string text { get; }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text;
    }
}
