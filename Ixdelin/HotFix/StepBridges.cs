/*
 * Data holders for individual subject-three projects, each derived from BaseHotfixBridge. Because
 * of that shared base, Subject3ControllerBridge.baseHotfixBridge can hold whichever project is
 * active. They carry only fields: error points, gear limits, time limits and, for the simulated
 * route, the ordered project bridges with their menu.
 */
using System.Collections.Generic;
using Ixdelin.Controller;
using UnityEngine;

namespace Ixdelin.HotFix
{
    /// <summary>
    /// 路口直行：场景中的错误点
    /// </summary>
    public class GoStraightOnBridge : BaseHotfixBridge
    {
        /// <summary>
        /// Starts as an empty array rather than null, so it can be iterated before the scene
        /// assigns points.
        /// </summary>
        public GameObject[] errorPoints = new GameObject[0];
    }

    /// <summary>
    /// 人行横道：场景中的错误点
    /// </summary>
    public class SidewalkBridge : BaseHotfixBridge
    {
        /// <summary>
        /// Empty by default, so loops over it run zero times until points are assigned.
        /// </summary>
        public GameObject[] errorPoints = new GameObject[0];
    }

    /// <summary>
    /// 模拟考场：路线上各项目的配置与菜单、当前进度
    /// </summary>
    public class SimulationBridge : BaseHotfixBridge
    {
        /// <summary>
        /// Kept parallel to stepsMenu by whoever fills them; nothing here enforces equal lengths.
        /// </summary>
        public List<BaseHotfixBridge> steps = new List<BaseHotfixBridge>();
        public List<Exam3Project> stepsMenu = new List<Exam3Project>();
        /// <summary>
        /// Nothing here keeps currentStep inside the bounds of steps, so readers must check it.
        /// </summary>
        public int currentStep;
        public string nextStepName;
        public GameObject overPoint;
        public GameObject uodownPOS;
        public UpDownShiftBridge upDownShift;
    }

    /// <summary>
    /// 靠边停车：各动作时限（秒）与终点触发器
    /// </summary>
    public class StopCarBridge : BaseHotfixBridge
    {
        /// <summary>
        /// Plain ints with no default other than 0; a 0 limit is stored as is.
        /// </summary>
        public int changeNullGearTime;
        public int closeLightTime;
        public int pullHandbrakeTime;
        public Behaviour stopCarOver;
    }

    /// <summary>
    /// 直线行驶：限速
    /// </summary>
    public class StraightTravelBridge : BaseHotfixBridge
    {
        public float maxCarSpeed;
    }

    /// <summary>
    /// 掉头：允许的最高档位
    /// </summary>
    public class TurnAroundBridge : BaseHotfixBridge
    {
        public int _maxGear;
    }

    /// <summary>
    /// 路口左转：错误点与允许的最高档位
    /// </summary>
    public class TurnLeftBridge : BaseHotfixBridge
    {
        public GameObject errorpoint1;
        public GameObject errorpoint2;
        public int maxGear;
    }

    /// <summary>
    /// 路口右转：错误点与允许的最高档位
    /// </summary>
    public class TurnRightBridge : BaseHotfixBridge
    {
        public GameObject errorpoint1;
        public GameObject errorpoint2;
        public int maxGear;
    }

    /// <summary>
    /// 加减档：各档位的目标档位顺序与待完成的目标
    /// </summary>
    public class UpDownShiftBridge : BaseHotfixBridge
    {
        /// <summary>
        /// Keyed by gear number, each mapping to an array of target names.
        /// </summary>
        public Dictionary<int, string[]> gearOrder = new Dictionary<int, string[]>();
        /// <summary>
        /// A queue, so targets are taken front first and the queue holds only those still to reach.
        /// </summary>
        public Queue<string> order = new Queue<string>();
    }
}
