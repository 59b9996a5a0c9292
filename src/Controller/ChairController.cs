/*
 * Moves the chair in response to AdjustChair events, one step per event along the local up/down or
 * forward/back axis, and returns it to the origin on reset. The transform is fetched from
 * ChairBridge on every call.
 */
using Ixdelin.Controller;
using Ixdelin.Event;
using HotFix_Project.Util;
using UnityEngine;
using Ixdelin.Manager.Controller;

namespace HotFix_Project.Controller
{
    public class ChairController
    {
        private float speed = 0.2f;

        private float _y;
        private float _z;

        private void Init()
        {
            EventManager.RegisterEventListener("AdjustChair", OnAdjustChair);
        }

        private void OnAdjustChair(EventData obj)
        {
            // Event data must hold a ChairAction; values not listed reach the default branch and
            // are only logged.
            ChairAction action = (ChairAction)obj.data;
            switch (action)
            {
                case ChairAction.Up:
                    AdjustChair(Vector3.up);
                    break;
                case ChairAction.Down:
                    AdjustChair(Vector3.down);
                    break;
                case ChairAction.Forward:
                    AdjustChair(Vector3.forward);
                    break;
                case ChairAction.Back:
                    AdjustChair(Vector3.back);
                    break;
                case ChairAction.ChairReset:
                    Reset();
                    break;
                default:
                    Logs.LogError("未处理的字段" + action);
                    break;
            }
        }

        private void Reset()
        {
            GetTransform().localPosition = Vector3.zero;
        }

        private void AdjustChair(Vector3 direction)
        {
            Vector3 localPos = GetTransform().localPosition;
            // Each event moves by speed × Time.deltaTime; at 60 fps that is 0.2 × 0.0167 ≈ 0.0033,
            // so climbing from 0 to the 0.03 height limit takes about 9 events.
            _y = localPos.y + direction.y * speed * Time.deltaTime;
            _z = localPos.z + direction.z * speed * Time.deltaTime;
            // Height stays within -0.05..0.03 and depth within -0.2..0.2; x is always written as
            // 0.
            _y = Mathf.Clamp(_y, -0.05f, 0.03f);
            _z = Mathf.Clamp(_z, -0.2f, 0.2f);
            GetTransform().localPosition = new Vector3(0, _y, _z);
        }

        private Transform GetTransform()
        {
            return ChairBridge.GetTransform();
        }

        private void OnDestroy()
        {
            EventManager.RemoveEventListener("AdjustChair", OnAdjustChair);
        }
    }
}
