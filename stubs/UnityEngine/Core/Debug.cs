// Stand-in for UnityEngine.Debug: the log goes to standard output.
using System;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Every line logged, for the host and tests to read; the newest last.</summary>
        public static readonly System.Collections.Generic.List<string> History = new System.Collections.Generic.List<string>();

        private static void Write(string prefix, object message)
        {
            string line = prefix + (message == null ? "Null" : message.ToString());
            History.Add(line);
            // Past 5000 lines the oldest 1000 go, so History holds the newest 4001 to 5000.
            if (History.Count > 5000)
            {
                History.RemoveRange(0, 1000);
            }
            Console.WriteLine(line);
        }

        public static void Log(object message)
        {
            Write("", message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write("", string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Write("Warning: ", message);
        }

        public static void LogError(object message)
        {
            Write("Error: ", message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write("Error: ", string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            Engine.ExceptionCount++;
            Write("Exception: ", exception);
        }
    }
}
