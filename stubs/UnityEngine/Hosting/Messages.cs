// Calls a script's message method by name, public or private, as the engine does; a message that
// returns IEnumerator starts as a coroutine; an exception is logged and the frame goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Hosting
{
    public static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();

        private static MethodInfo[] Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out MethodInfo[] found))
            {
                return found;
            }
            List<MethodInfo> list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && !list.Exists(o => o.GetBaseDefinition() == m.GetBaseDefinition()))
                    {
                        list.Add(m);
                    }
                }
            }
            found = list.ToArray();
            cache[(type, name)] = found;
            return found;
        }

        /// <summary>True when the script's class declares a method of that name.</summary>
        public static bool Has(MonoBehaviour target, string name)
        {
            return Find(target.GetType(), name).Length > 0;
        }

        /// <summary>Calls the method whose parameters take the arguments (or, failing that, one with no parameters); true when one was called.</summary>
        public static bool Send(MonoBehaviour target, string name, object[] args, bool sendMessage)
        {
            args = args ?? Array.Empty<object>();
            MethodInfo[] methods = Find(target.GetType(), name);
            if (methods.Length == 0)
            {
                return false;
            }
            MethodInfo chosen = null;
            foreach (MethodInfo m in methods)
            {
                if (Fits(m.GetParameters(), args))
                {
                    chosen = m;
                    break;
                }
            }
            object[] callArgs = args;
            if (chosen == null)
            {
                chosen = Array.Find(methods, m => m.GetParameters().Length == 0);
                callArgs = Array.Empty<object>();
                if (chosen == null)
                {
                    if (sendMessage)
                    {
                        Debug.LogError("Failed to call function " + name + " of class " + target.GetType().Name + ": the arguments do not match.");
                    }
                    return false;
                }
            }
            Invoke(target, chosen, callArgs);
            return true;
        }

        public static bool Fits(ParameterInfo[] ps, object[] args)
        {
            if (ps.Length != args.Length)
            {
                return false;
            }
            for (int i = 0; i < ps.Length; i++)
            {
                Type pt = ps[i].ParameterType;
                if (args[i] == null ? pt.IsValueType : !pt.IsInstanceOfType(args[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Invokes a method of a script; an exception it throws is logged as the engine logs it.</summary>
        public static object Invoke(MonoBehaviour target, MethodInfo method, object[] args)
        {
            try
            {
                object result = method.Invoke(target, args);
                if (result is IEnumerator routine && method.ReturnType == typeof(IEnumerator) && !target.destroyed && target.gameObject.activeInHierarchy)
                {
                    target.StartCoroutine(routine);
                }
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }
    }
}
