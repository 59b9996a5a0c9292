/*
 * Both visibility tests reduce to InView on single world points, so an object whose pivot and
 * child pivots are all off-screen counts as unseen even if its mesh shows.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Ixdelin.Util
{
    /// <summary>
    /// 杂项工具: 回科目二菜单、设置文字、判断物体是否在摄像机视野内。
    /// </summary>
    public static class Utils
    {
        private const string Subject2MenuScene = "Subject2Menu";

        /// <summary>
        /// 回到科目二菜单场景。
        /// </summary>
        public static void BackToSubject2Home()
        {
            SceneManager.LoadScene(Subject2MenuScene);
        }

        /// <summary>
        /// 设置物体上 Text 组件的文字。
        /// </summary>
        public static void SetTextByGameObject(GameObject go, string text)
        {
            // Throws when go is null or has no Text component.
            go.GetComponent<Text>().text = text;
        }

        /// <summary>
        /// 物体的位置在摄像机视野内。
        /// </summary>
        public static bool IsVisibleInCamera(Camera camera, Transform target)
        {
            return InView(camera, target.position);
        }

        /// <summary>
        /// 物体或它的任一子物体的位置在摄像机视野内。
        /// </summary>
        public static bool IsPartInCamera(Camera camera, Transform target)
        {
            if (InView(camera, target.position))
            {
                return true;
            }

            // Searches all descendants depth-first and stops at the first point in view, so a
            // hidden root with one visible grandchild gives true.
            for (int i = 0; i < target.childCount; i++)
            {
                if (IsPartInCamera(camera, target.GetChild(i)))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool InView(Camera camera, Vector3 position)
        {
            var p = camera.WorldToViewportPoint(position);
            // z > 0 rejects points behind the camera, whose x and y can still fall in 0..1; points
            // on the edges count as inside.
            return p.z > 0 && p.x >= 0 && p.x <= 1 && p.y >= 0 && p.y <= 1;
        }
    }
}
