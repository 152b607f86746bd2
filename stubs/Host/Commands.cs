// The host's commands: frames, press, key, axis, touch, dump and quit (see README.md).
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.UI;

namespace Host
{
    public class Commands
    {
        private readonly TextWriter output;

        public Commands(TextWriter output)
        {
            this.output = output;
        }

        /// <summary>Runs one command line; false when it is quit.</summary>
        public bool Run(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return true;
            }
            string[] parts = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string rest = parts.Length > 1 ? parts[1].Trim() : "";
            string[] words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            switch (parts[0])
            {
                case "frames":
                    Game.Frames(int.Parse(rest, CultureInfo.InvariantCulture));
                    break;
                case "press":
                    int space = rest.IndexOf(' ');
                    Press(space < 0 ? rest : rest.Substring(0, space), space < 0 ? null : rest.Substring(space + 1).Trim());
                    break;
                case "key":
                    Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), words[0], true), words[1] == "down");
                    break;
                case "axis":
                    Input.SetAxis(words[0], Parse(words[1]));
                    break;
                case "touch":
                    EasyTouch.RaiseTouch(int.Parse(words[0], CultureInfo.InvariantCulture), Parse(words[1]), Parse(words[2]), words[3]);
                    break;
                case "dump":
                    Dump();
                    break;
                case "quit":
                    return false;
                default:
                    output.WriteLine("Unknown command: " + line);
                    break;
            }
            return true;
        }

        private static float Parse(string s)
        {
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        /// <summary>What a tap on a control wired to Type.Method does: calls it on the first active instance of Type.</summary>
        public void Press(string target, string argument)
        {
            int dot = target.LastIndexOf('.');
            Type type = FindType(target.Substring(0, dot));
            string methodName = target.Substring(dot + 1);
            object arg = ParseArgument(argument);
            object[] args = arg == null ? Array.Empty<object>() : new[] { arg };
            MethodInfo method = null;
            foreach (MethodInfo m in type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                ParameterInfo[] ps = m.GetParameters();
                object[] converted = ps.Length == 1 && ps[0].ParameterType.IsEnum && arg is int ? new[] { Enum.ToObject(ps[0].ParameterType, arg) } : args;
                if (m.Name == methodName && Messages.Fits(ps, converted))
                {
                    method = m;
                    args = converted;
                }
            }
            if (method == null)
            {
                output.WriteLine("press: no method " + target + " takes " + (argument ?? "no argument"));
                return;
            }
            object instance = null;
            if (!method.IsStatic)
            {
                instance = UnityEngine.Object.FindObjectOfType(type);
                if (instance == null)
                {
                    output.WriteLine("press: no active " + type.Name);
                    return;
                }
            }
            output.WriteLine("> press " + target + (argument == null ? "" : " " + argument));
            try
            {
                method.Invoke(instance, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        private static object ParseArgument(string s)
        {
            if (s == null)
            {
                return null;
            }
            if (s.StartsWith("\"") && s.EndsWith("\"") && s.Length >= 2)
            {
                return s.Substring(1, s.Length - 2);
            }
            if (s == "true" || s == "false")
            {
                return s == "true";
            }
            if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
            {
                return i;
            }
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        private static Type FindType(string name)
        {
            foreach (Assembly a in new[] { typeof(GameController).Assembly, typeof(GameObject).Assembly })
            {
                foreach (Type t in a.GetTypes())
                {
                    if (t.Name == name || t.FullName == name)
                    {
                        return t;
                    }
                }
            }
            throw new ArgumentException("No type " + name);
        }

        /// <summary>Prints the loaded scene, the open menu and every active Text and InputField as path: text.</summary>
        public void Dump()
        {
            output.WriteLine("scene: " + Engine.ActiveScene);
            MenusManager menus = MenusManager.Instance();
            output.WriteLine("menu: " + (menus != null ? menus.GetCurMenuType().ToString() : "none"));
            foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
            {
                output.WriteLine(PathOf(text.transform) + ": " + text.text);
            }
            foreach (InputField field in UnityEngine.Object.FindObjectsOfType<InputField>())
            {
                output.WriteLine(PathOf(field.transform) + ": " + field.text);
            }
        }

        public static string PathOf(Transform t)
        {
            StringBuilder b = new StringBuilder(t.name);
            for (Transform p = t.parent; p != null; p = p.parent)
            {
                b.Insert(0, p.name + "/");
            }
            return b.ToString();
        }
    }
}
