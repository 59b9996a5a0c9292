/*
 * Tests exercise hot-fix utility helpers and demo classes by passing fully qualified type names to
 * the base class's CallStatic, Create and Call helpers. They then check return values and the
 * shared Logged text. Each test first sets global state, such as Application.platform or
 * GlobalStore.Version, then invokes, then asserts on the results and on exact log lines. The
 * coroutine and MonoBehaviour tests advance simulated time with Seconds or frames with Frames
 * before checking. GlobalStore fields are static and outlive a test, so a test that changes one
 * restores it.
 */
using System.Reflection;
using Ixdelin.Entity;
using UnityEngine;
using Xunit;
using SignController = HotFix_Project.Subject2.Game.Controller.SignController;

namespace HotFix_Project.Tests
{
    public class UtilTests : WorldTest
    {
        /// <summary>
        /// Namespace prefix for the Util types; U + "Logs" gives "HotFix_Project.Util.Logs".
        /// </summary>
        private const string U = "HotFix_Project.Util.";

        /// <summary>
        /// Counts lines of Logged that equal the argument exactly: (?m) lets ^ match at every line
        /// start, and \r?$ accepts both LF and CRLF endings.
        /// </summary>
        private int Count(string line)
        {
            return System.Text.RegularExpressions.Regex.Matches(Logged, "(?m)^" + line + "\r?$").Count;
        }

        /// <summary>
        /// Each row gives the platform, the version, the expected result, the platform name that
        /// must appear on exactly one log line, and the verdict marker; a null marker means no
        /// marker is logged and the log shows the client version text followed by the version
        /// instead. The last row casts 1 to RuntimePlatform and expects the "Others" branch.
        /// </summary>
        [Theory]
        [InlineData(RuntimePlatform.WindowsEditor, "1.5.6.0", true, "Editor", "符合")]
        [InlineData(RuntimePlatform.WindowsEditor, "1.5.5.5", true, "Editor", null)]
        [InlineData(RuntimePlatform.WindowsEditor, "1.5.5", false, "Editor", "长度")]
        [InlineData(RuntimePlatform.Android, "1.5.4.9", false, "Android", "落后")]
        [InlineData(RuntimePlatform.OSXEditor, "10.8.0", true, "OSX Editor", "符合")]
        [InlineData(RuntimePlatform.IPhonePlayer, "10.7.3", false, "iOS", "落后")]
        [InlineData((RuntimePlatform)1, "1.5.5.5", false, "Others", "长度")]
        public void CheckVersion_PerPlatform(RuntimePlatform platform, string version, bool ok, string name, string verdict)
        {
            Application.platform = platform;
            GlobalStore.Version = version;
            Assert.Equal(ok, CallStatic(U + "HotFixUtils", "CheckVersion"));
            Assert.Equal(1, Count(name));
            // At most one verdict marker may appear in the log, and none when verdict is null.
            Assert.Equal(verdict == null ? 0 : 1, System.Text.RegularExpressions.Regex.Matches(Logged, "符合|落后|长度").Count);
            Assert.Contains(verdict ?? "客户端版本" + version, Logged);
        }

        [Fact]
        public void CheckVersion_AgainstLastVersion()
        {
            GlobalStore.Version = "2.0.1";
            // With an argument, GlobalStore.Version is compared against it: "2.0.1" against
            // "2.0.0" gives true and against "2.1.0" gives false. "2.0" has fewer segments, so it
            // fails with the length error.
            Assert.Equal(true, CallStatic(U + "HotFixUtils", "CheckVersion", "2.0.0"));
            Assert.Equal(false, CallStatic(U + "HotFixUtils", "CheckVersion", "2.1.0"));
            Assert.Equal(false, CallStatic(U + "HotFixUtils", "CheckVersion", "2.0"));
            Assert.Contains("[错误] 版本号长度不一致", Logged);
        }

        [Fact]
        public void ReflexUtil_SetsAndGetsStaticStrings()
        {
            Assert.Equal(true, CallStatic(U + "ReflexUtil", "SetModelValue", "VideoTeachName", "临沂罗庄线", typeof(GlobalStore)));
            Assert.Equal("临沂罗庄线", GlobalStore.VideoTeachName);
            Assert.Equal("临沂罗庄线", CallStatic(U + "ReflexUtil", "GetModelValue", "VideoTeachName", typeof(GlobalStore)));
            // An unknown member makes SetModelValue return false, while GetModelValue throws; the
            // reflective call wraps that exception in TargetInvocationException.
            Assert.Equal(false, CallStatic(U + "ReflexUtil", "SetModelValue", "Nope", "x", typeof(GlobalStore)));
            var e = Assert.Throws<TargetInvocationException>(() => CallStatic(U + "ReflexUtil", "GetModelValue", "Nope", typeof(GlobalStore)));
            Assert.IsType<System.NullReferenceException>(e.InnerException);
            // Restores the static field so later tests start from an empty value.
            GlobalStore.VideoTeachName = "";
        }

        [Fact]
        public void Logs_Forms()
        {
            CallStatic(U + "Logs", "LogInfo", "abc");
            CallStatic(U + "Logs", "LogInfo", (object)null);
            CallStatic(U + "Logs", "Log", (object)null);
            CallStatic(U + "Logs", "LogError", "e");
            CallStatic(U + "Logs", "LogWarningFormat", "{0}-{1}", new object[] { 1, 2 });
            CallStatic(U + "Logs", "LogErrorFormat", "{0}!", new object[] { 3 });
            // LogInfo(null) gives an empty colored span, while Log(null) writes "Null".
            Assert.Equal(new[] { "<color=#FF8C00>abc</color>", "<color=#FF8C00></color>", "Null", "[错误] e", "[警告] 1-2", "[错误] 3!" },
                Logged.Trim().Split('\n'));
        }

        [Fact]
        public void Singleton_OneLazyInstance_OrTheOneInitSet()
        {
            // The first Instance access creates the object and logs the allocation line once; a
            // second access returns the same object.
            var a = HotFix_Project.Base.Singleton<SignController>.Instance;
            Assert.Same(a, HotFix_Project.Base.Singleton<SignController>.Instance);
            Assert.Equal(1, Count("申请新的空间SignController"));
            var s = Create("HotFix_Project.Subject2.Game.Controller.SignController");
            Call(s, "Init");
            // Init on a separately created object installs it as the singleton without logging a
            // new allocation.
            Assert.Same(s, HotFix_Project.Base.Singleton<SignController>.Instance);
            Assert.Equal(1, Count("申请新的空间SignController"));
        }

        [Fact]
        public void Demos_BindingRedirectionInheritance()
        {
            CallStatic("HotFix_Project.TestCLRBinding", "RunTest");
            CallStatic("HotFix_Project.TestCLRRedirection", "RunTest");
            var t = (TestClassBase)CallStatic("HotFix_Project.TestInheritance", "NewObject");
            t.TestAbstract(5);
            t.TestVirtual("x");
            t.Value = 7;
            Assert.Equal(7, t.Value);
            Assert.Equal(new[] { "看看这行的详细Log信息", "!! TestInheritance.TestAbstract gg =5", "!! TestClassBase.TestVirtual, str = x", "!! TestInheritance.TestVirtual str =x" },
                Logged.Trim().Split('\n'));
        }

        [Fact]
        public void Demo_CoroutineWaitsThreeSeconds()
        {
            CallStatic("HotFix_Project.TestCoroutine", "RunTest");
            Assert.Contains("开始协程,t=" + Time.time, Logged);
            // After 2.9 seconds the coroutine is still waiting; after 3.1 seconds in total its
            // message appears.
            Seconds(2.9f);
            Assert.DoesNotContain("等待了3秒", Logged);
            Seconds(0.2f);
            Assert.Contains("等待了3秒,t=", Logged);
        }

        [Fact]
        public void Demo_MonoBehaviours()
        {
            var go = new GameObject("go");
            CallStatic("HotFix_Project.TestMonoBehaviour", "RunTest", go);
            Assert.NotNull(go.GetComponent<SomeMonoBehaviour>());
            CallStatic("HotFix_Project.TestMonoBehaviour", "RunTest2", go);
            Assert.Contains("!!!TestMonoBehaviour.RunTest2 mb= ", Logged);
            Assert.Equal(1, Count("!!! SomeMonoBehaviour2.Test2"));
            // Update output appears only after a frame has been advanced.
            Frames(1);
            Assert.Contains("!! SomeMonoBehaviour.Update", Logged);
        }

        [Fact]
        public void NullTest_LogsTextOrNull()
        {
            var n = Create("HotFix_Project.Src.Subject3.Test.NullTest");
            Call(n, "TTT", "hi");
            // A null argument is logged as "Null".
            Call(n, "TTT", (string)null);
            Assert.Equal(new[] { "hi", "Null" }, Logged.Trim().Split('\n'));
        }
    }
}
