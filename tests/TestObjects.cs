// Test-side set-up: serialized fields set by name (private and static ones too), an offline room
// and a SoundManager with no clips.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Game.Tests
{
    internal static class TestObjects
    {
        private static FieldInfo Field(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    return f;
                }
            }
            throw new MissingFieldException(type.Name, name);
        }

        /// <summary>Sets a field of the object, or a static field when target is a Type.</summary>
        public static T Set<T>(this T target, string name, object value)
        {
            Type type = target as Type;
            Field(type ?? target.GetType(), name).SetValue(type == null ? target : null, value);
            return target;
        }

        public static object Get(this object target, string name)
        {
            return Field(target.GetType(), name).GetValue(target);
        }

        public static void OfflineRoom()
        {
            PhotonNetwork.offlineMode = true;
            PhotonNetwork.CreateRoom(null, new RoomOptions(), null);
        }

        public static void Sounds()
        {
            new GameObject("SoundManager").AddComponent<SoundManager>().Set("soundDict", new List<SoundManager.GameSoundEntry>());
        }
    }
}
