/*
 * Connects main-project code to the hot-update subject-three controller through two channels:
 * static delegate slots that the hot-update side fills, and calls by name through reflection on
 * the hotfix object. Every getter on Instance just invokes its slot, so reading one before its
 * slot is set throws a NullReferenceException. Writes to Crossing and IsInitState go through
 * CallHotfix, while IsCrimpingLock uses its Action slot.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Ixdelin.Controller;
using Ixdelin.ExamManager;

namespace Ixdelin.HotFix
{
    /// <summary>
    /// 主工程与热更 Subject3Controller 之间的桥。静态槽由热更控制器在 Init 中填入；
    /// Instance 上的状态属性经这些槽读取，写入（Crossing、IsInitState、IsCrimpingLock）交给热更控制器。
    /// 热更控制器没有发布 SetCrossing/SetIsInitState 槽，由 hotfix（创建热更控制器者填入）按方法名调用。
    /// </summary>
    public class Subject3ControllerBridge
    {
        /// <summary>
        /// Created with the type, so hotfix, baseHotfixBridge and simulationBridge are null until
        /// assigned.
        /// </summary>
        public static Subject3ControllerBridge Instance = new Subject3ControllerBridge();

        public static Func<int> GetCurrentGearFunc;
        public static Func<float> GetCurrentSpeedFunc;
        public static Func<float> GetChangeLineInterval;
        public static Func<bool> GetIsEndFunc;
        public static Func<bool> GetIsInitState;
        public static Func<CarTurnLight> GetCurrentTurnLight;
        public static Func<RoadLine> GetCurrentCarLine;
        public static Func<bool> GetCrossing;
        public static Func<Dictionary<CarWheelType, RoadLine>> GetCarLineState;
        public static Func<Dictionary<int, GearRegion>> GetGearRegion;
        public static Func<DirectionType> GetCurrentDirectionType;
        public static Func<int> GetCurrentSortindex;
        public static Func<int> GetOldSortIndex;
        public static Func<int> GetNullGearTime;
        public static Func<int> GetCluthMaxTime;
        public static Func<float> GetCurrentScore;
        public static Func<string[]> GetErrorRecordFun;
        public static Func<int> GetUseMaxGearFun;
        public static Func<float> GetMoreSecondMaxGearTimeFun;
        public static Action<bool> SetIsCrimpingLock;
        public static Action RemoveScoreEventListenerAll;
        public static Action<string, float> AdderrorRecord;
        public static Action ResetRecords;

        /// <summary>
        /// 热更 Subject3Controller 对象
        /// </summary>
        public object hotfix;
        /// <summary>
        /// 当前项目场景给出的配置
        /// </summary>
        public BaseHotfixBridge baseHotfixBridge;
        public SimulationBridge simulationBridge;

        public Exam3Project GetCurrentProject
        {
            // Reads Subject3Store directly, so it needs no slot and works before the hot-update
            // side starts.
            get { return Subject3Store.exam3; }
        }

        public int GetUseMaxGear
        {
            get { return GetUseMaxGearFun(); }
        }

        public float GetMoreSecondMaxGearTime
        {
            get { return GetMoreSecondMaxGearTimeFun(); }
        }

        public int CurrentSortindex
        {
            get { return GetCurrentSortindex(); }
        }

        public CarTurnLight CurrentTurnLight
        {
            get { return GetCurrentTurnLight(); }
        }

        public RoadLine CurrentCarLine
        {
            get { return GetCurrentCarLine(); }
        }

        public bool IsEnd
        {
            get { return GetIsEndFunc(); }
        }

        public bool Crossing
        {
            get { return GetCrossing(); }
            // Goes through CallHotfix, so it throws while hotfix is still null.
            set { CallHotfix("SetCrossing", value); }
        }

        public bool IsInitState
        {
            get { return GetIsInitState(); }
            set { CallHotfix("SetIsInitState", value); }
        }

        public bool IsCrimpingLock
        {
            // Write-only; it throws if SetIsCrimpingLock has not been assigned.
            set { SetIsCrimpingLock(value); }
        }

        /// <summary>
        /// 按方法名调用热更控制器的方法；没有该名的方法时，设置该名的公有字段
        /// </summary>
        internal void CallHotfix(string method, params object[] values)
        {
            // Searches public and non-public instance methods on the hotfix object's runtime type.
            // If two overloads share the name, GetMethod throws AmbiguousMatchException.
            MethodInfo info = hotfix.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (info == null)
            {
                // The fallback finds only public instance fields and uses values[0]. With no
                // values it throws IndexOutOfRangeException, and an unknown name throws because
                // GetField returns null. For example, CallHotfix("activeTurnLightTime", 3f) sets
                // that field to 3.
                hotfix.GetType().GetField(method).SetValue(hotfix, values[0]);
                return;
            }
            // The values must match the parameters in count and type or Invoke throws. Exceptions
            // raised inside the method arrive wrapped in TargetInvocationException. For example,
            // CallHotfix("SetCrossing", true) calls SetCrossing(true).
            info.Invoke(hotfix, values);
        }
    }
}
