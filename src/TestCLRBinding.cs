/*
 * Calls CLRBindingTestClass.DoSomeTest 100,000 times, with the loop index as both arguments.
 */
using UnityEngine;

namespace HotFix_Project
{
    public class TestCLRBinding
    {
        public static void RunTest()
        {
            for (var i = 0; i < 100000; ++i)
            {
                CLRBindingTestClass.DoSomeTest(i, i);
            }
        }
    }
}
