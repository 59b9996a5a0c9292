// The start: plays Unity's and ILRuntime's part for the hot-fix assembly (HotFix_Project) and runs the
// C# script named on the command line against it, with every project assembly referenced and its namespaces imported.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace HotFixHost
{
    /// <summary>
    /// What a script sees as globals: create hot-fix objects and call their methods by name (ILRuntime's part),
    /// advance frames and name the content folder (Unity's part).
    /// </summary>
    public class Host
    {
        private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static readonly Assembly HotFix = typeof(HotFix_Project.Util.Logs).Assembly;

        public static Type HotFixType(string fullName)
        {
            return HotFix.GetType(fullName, true);
        }

        /// <summary>Creates a hot-fix object from its full class name.</summary>
        public object Create(string fullName, params object[] args)
        {
            return Activator.CreateInstance(HotFixType(fullName), All, null, args, null);
        }

        /// <summary>Calls a method of a hot-fix object by name, private ones included.</summary>
        public object Call(object target, string method, params object[] args)
        {
            return Invoke(target.GetType(), target, method, args);
        }

        /// <summary>Calls a static method of a hot-fix class by name.</summary>
        public object CallStatic(string fullName, string method, params object[] args)
        {
            return Invoke(HotFixType(fullName), null, method, args);
        }

        private static object Invoke(Type type, object target, string method, object[] args)
        {
            var found = type.GetMethods(All).FirstOrDefault(m => m.Name == method && Fits(m.GetParameters(), args));
            if (found == null)
            {
                throw new MissingMethodException(type.FullName, method);
            }
            return found.Invoke(target, args);
        }

        private static bool Fits(ParameterInfo[] parameters, object[] args)
        {
            if (parameters.Length != args.Length)
            {
                return false;
            }
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] != null && !parameters[i].ParameterType.IsInstanceOfType(args[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Advances the engine by whole frames.</summary>
        public void Frames(int count, float deltaTime = 1f / 60)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.Step(deltaTime);
            }
        }

        /// <summary>Advances the engine by the given seconds of game time.</summary>
        public void Seconds(float seconds, float deltaTime = 1f / 60)
        {
            Frames((int)Math.Ceiling(seconds / deltaTime), deltaTime);
        }

        /// <summary>The folder the Addressables content is loaded from.</summary>
        public string ContentFolder
        {
            get { return Addressables.ContentFolder; }
            set { Addressables.ContentFolder = value; }
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project host -- <script.csx>");
                return 2;
            }
            var assemblies = new[] { typeof(GameObject).Assembly, typeof(Ixdelin.Event.EventManager).Assembly, Host.HotFix, typeof(Host).Assembly };
            var imports = assemblies.SelectMany(a => a.GetTypes()).Select(t => t.Namespace)
                .Where(n => n != null && !n.StartsWith("Microsoft") && !n.StartsWith("System")).Distinct()
                .Concat(new[] { "System", "System.Collections", "System.Collections.Generic", "System.Linq" });
            var options = ScriptOptions.Default.WithReferences(assemblies).WithImports(imports)
                .WithFilePath(Path.GetFullPath(args[0]));
            try
            {
                CSharpScript.RunAsync(File.ReadAllText(args[0]), options, new Host(), typeof(Host)).Wait();
            }
            catch (AggregateException e)
            {
                Console.Error.WriteLine(e.InnerException);
                return 1;
            }
            catch (CompilationErrorException e)
            {
                Console.Error.WriteLine(string.Join(Environment.NewLine, e.Diagnostics));
                return 1;
            }
            return 0;
        }
    }
}
