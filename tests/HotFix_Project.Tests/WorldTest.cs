using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HotFixHost;
using Ixdelin.Event;
using UnityEngine;
using Object = UnityEngine.Object;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace HotFix_Project.Tests
{
    /// <summary>
    /// Each test starts from an empty world: no objects, listeners, singletons or timers left by another test.
    /// The host's globals create hot-fix objects and call them by name, as the program does.
    /// </summary>
    public abstract class WorldTest : Host, IDisposable
    {
        private const BindingFlags Statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>Every event fired under the names given to Listen, in order.</summary>
        protected readonly List<(string name, EventData data)> Fired = new List<(string, EventData)>();

        private readonly System.IO.StringWriter _console = new System.IO.StringWriter();

        protected WorldTest()
        {
            Reset();
            Console.SetOut(_console);
        }

        /// <summary>Everything logged (Debug.Log goes to the console) since the test began.</summary>
        protected string Logged
        {
            get { return _console.ToString(); }
        }

        public void Dispose()
        {
            Reset();
        }

        private static void Reset()
        {
            foreach (Object go in Resources.FindObjectsOfTypeAll(typeof(GameObject)))
            {
                Object.Destroy(go);
            }
            Time.timeScale = 1;
            // The client's own version on the stand-in's default platform, not a replay.
            Application.platform = RuntimePlatform.WindowsEditor;
            Ixdelin.Entity.GlobalStore.Version = "1.5.5.5";
            Ixdelin.Entity.ReplayStore.IsReplay = false;
            ((IDictionary)typeof(EventManager).GetField("Listeners", Statics).GetValue(null)).Clear();
            ((IDictionary)typeof(Ixdelin.Util.TimeUtils).GetField("Timers", Statics).GetValue(null)).Clear();
            foreach (var assembly in new[] { typeof(EventManager).Assembly, HotFix })
            {
                foreach (var type in assembly.GetTypes())
                {
                    if (type.IsAbstract || type.IsGenericTypeDefinition || type.IsValueType || type.GetConstructor(Type.EmptyTypes) == null)
                    {
                        continue;
                    }
                    foreach (var singleton in new[] { typeof(Ixdelin.Base.Singleton<>), typeof(HotFix_Project.Base.Singleton<>) })
                    {
                        foreach (var field in singleton.MakeGenericType(type).GetFields(Statics))
                        {
                            if (field.FieldType == type)
                            {
                                field.SetValue(null, null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>Records the named events into Fired.</summary>
        protected void Listen(params string[] names)
        {
            foreach (var name in names)
            {
                EventManager.RegisterEventListener(name, e => Fired.Add((name, e)));
            }
        }

        /// <summary>The payloads of the recorded events of one name.</summary>
        protected List<EventData> Events(string name)
        {
            return Fired.FindAll(f => f.name == name).ConvertAll(f => f.data);
        }

        protected static void Fire(string name, object data = null)
        {
            EventManager.FireEvent(name, new EventData { data = data });
        }
    }
}
