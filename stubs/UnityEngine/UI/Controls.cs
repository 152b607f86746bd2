// Stand-ins for UnityEngine.UI's controls (Selectable, Button, Slider, InputField, ScrollRect):
// they keep their state; a tap is the host calling the wired handler, so none takes input.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
    }

    public class Button : Selectable
    {
        private ButtonClickedEvent clicked = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return clicked; }
            set { clicked = value; }
        }

        [Serializable]
        public class ButtonClickedEvent
        {
            [NonSerialized]
            private readonly List<Action> calls = new List<Action>();

            public void AddListener(Action call)
            {
                calls.Add(call);
            }

            public void RemoveListener(Action call)
            {
                calls.Remove(call);
            }

            public void RemoveAllListeners()
            {
                calls.Clear();
            }

            public void Invoke()
            {
                foreach (Action call in calls.ToArray())
                {
                    call();
                }
            }
        }
    }

    public class Slider : Selectable
    {
        public float minValue;
        public float maxValue = 1f;
        private float current;

        public float value
        {
            get { return current; }
            set { current = Mathf.Clamp(value, minValue, maxValue); }
        }
    }

    public class InputField : Selectable
    {
        public int characterLimit;
        private string content = string.Empty;

        public string text
        {
            get { return content; }
            set
            {
                content = value ?? string.Empty;
                if (characterLimit > 0 && content.Length > characterLimit)
                {
                    content = content.Substring(0, characterLimit);
                }
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        /// <summary>
        /// Plain fields here, so setting a normalized position or the velocity moves nothing,
        /// unlike Unity, where these are ScrollRect properties that scroll the content.
        /// </summary>
        public float horizontalNormalizedPosition;
        public float verticalNormalizedPosition;
        public Vector2 velocity;
    }
}
