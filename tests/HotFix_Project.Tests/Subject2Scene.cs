using Ixdelin.Base;
using Ixdelin.Component;
using UnityEngine;

namespace HotFix_Project.Tests
{
    /// <summary>
    /// Builds the pieces of a 科目二 scene: the car with its wheels, cameras and sign, and course boxes on layers and tags.
    /// </summary>
    public static class Subject2Scene
    {
        /// <summary>
        /// A car at the origin facing +z, wheels 0.8 to the sides and 1.3 ahead/behind. The scene's main-program parts
        /// (ExamBase, Subject2LightManager) are started first, as the scene does, so they see the car's events.
        /// </summary>
        public static RCC_CarControllerV3 Car(Vector3 position)
        {
            _ = ExamBase.Instance;
            _ = Subject2LightManager.Instance;
            var car = new GameObject("car") { tag = "Player" }.AddComponent<RCC_CarControllerV3>();
            car.gameObject.layer = LayerMask.NameToLayer("Player");
            car.FrontLeftWheelTransform = Child(car.transform, "FL", new Vector3(-0.8f, 0, 1.3f));
            car.FrontRightWheelTransform = Child(car.transform, "FR", new Vector3(0.8f, 0, 1.3f));
            car.RearLeftWheelTransform = Child(car.transform, "RL", new Vector3(-0.8f, 0, -1.3f));
            car.RearRightWheelTransform = Child(car.transform, "RR", new Vector3(0.8f, 0, -1.3f));
            Child(car.transform, "frontBumper", new Vector3(0, 0.3f, 2.2f));
            car.topCamera = Child(car.transform, "topCamera", new Vector3(0, 10, 0)).gameObject.AddComponent<Camera>();
            car.leftMirrorCamera = Child(car.transform, "leftMirror", new Vector3(-1, 1, 0.5f)).gameObject.AddComponent<Camera>();
            car.rightMirrorCamera = Child(car.transform, "rightMirror", new Vector3(1, 1, 0.5f)).gameObject.AddComponent<Camera>();
            car.sign = Child(car.transform, "sign", Vector3.zero).gameObject;
            car.transform.position = position;
            return car;
        }

        public static Transform Child(Transform parent, string name, Vector3 localPosition)
        {
            var child = new GameObject(name).transform;
            child.SetParent(parent);
            child.localPosition = localPosition;
            return child;
        }

        /// <summary>A box collider on the named layer (and tag, if given).</summary>
        public static Transform Box(string name, string layer, Vector3 position, Vector3 size, Transform parent = null, string tag = null)
        {
            var go = new GameObject(name);
            go.layer = LayerMask.NameToLayer(layer);
            if (tag != null)
            {
                go.tag = tag;
            }
            go.AddComponent<BoxCollider>().size = size;
            if (parent != null)
            {
                go.transform.SetParent(parent);
            }
            go.transform.position = position;
            return go.transform;
        }
    }
}
