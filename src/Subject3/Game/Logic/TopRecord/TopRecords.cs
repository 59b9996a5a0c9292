/*
 * Keeps static, shared score state: a list of error lines, a score that starts at 100, and
 * callbacks that receive the new score on every change. The static SetCurrentScore(float)
 * subtracts a deduction and notifies the callbacks. The instance SetCurrentScore(EventData) adds
 * the score from a Suject3EventData and notifies them, ignoring any other data type. ResetRecords
 * clears the errors and sets the score back to 100 but keeps the callbacks, which only
 * RemoveScoreEventListenerAll clears.
 */
using Ixdelin;
using Ixdelin.Entity;
using Ixdelin.Event;
using HotFix_Project.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace HotFix_Project.Src.Subject3.Game.Logic.TopRecord
{
    class TopRecords
    {
        //错误记录
        public static List<string> errorRecords = new List<string>();
        //存放一个实时的当前分数的函数接口
        public static List<System.Action<float>> scoreEventListener = new List<Action<float>>();
        public static float currentScore = 100f;

        //添加一个回调函数
        public static void AddScoreEventListener(Action<float> action)
        {
            // Contains uses delegate equality, so the same method on the same target is added only
            // once.
            if(!scoreEventListener.Contains(action))
            {
                scoreEventListener.Add(action);
            }
            else
            {
                Logs.Log("已有相同函数");
            }
        }
        public static void RemoveScoreEventListenerAll()
        {
            scoreEventListener.Clear();
        }

        /// <summary>
        /// 记录当前错误与扣分
        /// </summary>
        /// <param name="content">内容</param>
        /// <param name="value">扣分数</param>
        public static void AddErrorRecord(string content, float value)
        {
            // Content "X" with value 10 is stored as "X   扣10".
            errorRecords.Add(content + "   扣" + value);
        }

        /// <summary>
        /// 获取错误记录
        /// </summary>
        /// <returns></returns>
        public static string[] GetErrorRecord()
        {
            // Returns a new array, so callers cannot change the stored list through it.
            return errorRecords.ToArray();
        }

        /// <summary>
        /// 设置当前分数
        /// </summary>
        /// <param name="value">扣分数</param>
        public static void SetCurrentScore(float value)
        {
            // The value is subtracted, not assigned: a score of 100 with value 10 gives 90, and
            // each listener gets 90. Nothing stops the score going below zero.
            currentScore -= value;
            foreach(Action<float> item in scoreEventListener)
            {
                //逐次调用回调函数
                item(currentScore);
            }
        }
        /// <summary>
        /// 增加分数加/加分数，监听回调
        /// </summary>
        /// <param name="eventData"></param>
        public void SetCurrentScore(EventData data)
        {

            // Only a Suject3EventData adds points; any other type, or null, leaves the score
            // unchanged.
            Suject3EventData subject3 = data as Suject3EventData;
            //如果是个加分的话
            if (subject3 != null)
            {
                currentScore += subject3.score;
                if (scoreEventListener != null && scoreEventListener.Count > 0)
                {
                    foreach (Action<float> item in scoreEventListener)
                    {
                        item(currentScore);
                    }
                }

            }

        }

        /// <summary>
        /// 重设数据
        /// </summary>
        public static void ResetRecords()
        {
            errorRecords.Clear();
            currentScore = 100f;
        }
    }
}
