/*
 * Sets the car Rigidbody's drag by slope direction while the whole car is on a checked road.
 * UpDataCarLocation records whether one car component has entered the road. Once every component
 * in componentLocationDic agrees, it either starts the "行进方向向量" coroutine (all entered) or stops
 * it and puts drag back to 0.05 (all out). While that coroutine runs, DirectionOfTravel compares
 * the z positions of the front and back wheels every half second for types "ZP" and "ZR" and
 * applies the up-slope or down-slope drag. Init must run first, and the setters supply the drag
 * values and the type.
 */
using Ixdelin;
using Ixdelin.Controller;
using Ixdelin.HotFix;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace HotFix_Project.Src.Subject3.Game.Logic.SceneLogic
{
    public class SlopeRoad
    {
        private Subject3Controller subject3Controller;
        private float upSlope;
        private float downSlope;
        private bool isUpSlope;
        private string type;
        public void SetUpSlope(float value)
        {
            upSlope = value;

        }
        public void SetDownSlope(float value)
        {
            downSlope = value;
        }

        public void SetSlopeDirection(string value)
        {
            type = value;
        }
        public void Init()
        {
            subject3Controller = Subject3Controller.instance;
        }
        public IEnumerator DirectionOfTravel()
        {
            // Waiting one frame lets the setters run before the loop first reads the type and drag
            // values.
            yield return 0;//为了等待赋值上坡下坡角度
            WaitForSeconds delay = new WaitForSeconds(0.5f);

            while (true)
            {
                //判断坡道方向 前提是赋值不为0 才可以判断高度
                if (type == "ZP"|| type== "ZR")
                {
                    // The z difference is scaled by 100 and truncated, so the front wheel must
                    // lead by at least 0.01. For example, a difference of 0.008 becomes 0 and
                    // counts as not uphill.
                    isUpSlope = (int)((subject3Controller.componentLocationDic[CarComponentType.frontWheel].transform.position.z - subject3Controller.componentLocationDic[CarComponentType.backWheel].transform.position.z) * 100) > 0;
                    ChangeCarDragForceZ();
                }
                else if (type == "XP" || type == "XR")
                {

                }
                yield return delay;
            }
        }
        /// <summary>
        /// For "ZR" the two values swap roles: uphill gets downSlope and downhill gets upSlope. Any
        /// other type uses them as named.
        /// </summary>
        public void ChangeCarDragForceZ()
        {
            //判断是否是上坡
            if (isUpSlope)
                subject3Controller.Car.GetComponent<Rigidbody>().drag = type == "ZR" ? downSlope : upSlope;
            else
                subject3Controller.Car.GetComponent<Rigidbody>().drag = type == "ZR" ? upSlope : downSlope;
        }
        public void UpDataCarLocation(CarComponentType carComponentType, bool isEnterCheckRoad)
        {
            subject3Controller.componentLocationDic[carComponentType].isEnterCheckRoad = isEnterCheckRoad;
            CheckEnterRoadState();
        }

        private void CheckEnterRoadState()
        {

            // The back wheel's flag is the reference. If any component differs from it, the method
            // returns and nothing starts or stops until all components agree.
            bool entered = subject3Controller.componentLocationDic[CarComponentType.backWheel].isEnterCheckRoad;
            foreach (CarComponentType t in subject3Controller.componentLocationDic.Keys)
            {
                if (subject3Controller.componentLocationDic[t].isEnterCheckRoad != entered)
                    return;
            }
            if (entered)
            {
                ILRuntimeWrapper.Instance.DoCoroutineHotfix(DirectionOfTravel(), "行进方向向量");//启动判断坡道方向协程
            }
            else
            {
                //停止坡道判断协程
                ILRuntimeWrapper.Instance.StopCoroutineHotfix("行进方向向量");
                subject3Controller.Car.GetComponent<Rigidbody>().drag = 0.05f;  //还原摩擦力
            }
        }
    }
}
