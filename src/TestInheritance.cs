/*
 * Subclasses TestClassBase and overrides Value, TestAbstract and TestVirtual. The TestVirtual
 * override runs the base implementation before it logs. NewObject returns a new instance on each
 * call.
 */
using UnityEngine;

namespace HotFix_Project
{
    public class TestInheritance : TestClassBase
    {
        public override int Value { get; set; }

        public override void TestAbstract(int gg)
        {
            Debug.Log("!! TestInheritance.TestAbstract gg =" + gg);
        }
        public override void TestVirtual(string str)
        {
            base.TestVirtual(str);
            Debug.Log("!! TestInheritance.TestVirtual str =" + str);
        }

        public static TestInheritance NewObject()
        {
            return new TestInheritance();
        }
    }
}
