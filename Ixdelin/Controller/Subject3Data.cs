/*
 * Plain data types for subject three: lane-board definitions, per-gear speed ranges, the positions
 * of car parts on the ramp-check road, and judge items.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ixdelin.Controller
{
    /// <summary>
    /// 车道板定义：所在道路、行驶方向、车道及其排序
    /// </summary>
    public class LineDefinition
    {
        public RoadName roadName;
        public DirectionType directionType;
        public RoadLine roadLine;
        public int sortIndex;
        /// <summary>
        /// 变到这些排序的车道不需要打转向灯
        /// </summary>
        public List<int> unwantedLightSortIndex = new List<int>();
    }

    /// <summary>
    /// 手动挡某一档位的合理车速区间（mixSpeed 为下限）
    /// </summary>
    public class GearRegion
    {
        public float maxSpeed;
        /// <summary>
        /// Nothing here checks that mixSpeed is not above maxSpeed.
        /// </summary>
        public float mixSpeed;
    }

    /// <summary>
    /// 车辆部件在坡道检测路段上的位置
    /// </summary>
    public class ComponentLocation
    {
        public Transform transform;
        public bool isEnterCheckRoad;
    }

    /// <summary>
    /// 考试项目中的一个评判项
    /// </summary>
    public class JudgeData
    {
        public string name;
        public float score;
        public int type;
        public bool state;

        /// <summary>
        /// Assigns the arguments directly, with no validation.
        /// </summary>
        public JudgeData(string name, float score, int type, bool state)
        {
            this.name = name;
            this.score = score;
            this.type = type;
            this.state = state;
        }
    }
}
