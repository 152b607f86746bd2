// Stand-ins for UnityEngine.UI's graphics (Graphic, MaskableGraphic, Text, Image) and the
// Shadow/Outline effects: each records what it would show and draws nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        private string content = string.Empty;

        public string text
        {
            get { return content; }
            set { content = value ?? string.Empty; }
        }
    }

    public class Image : MaskableGraphic
    {
        private Sprite shown;
        private float fill = 1f;

        public Sprite sprite
        {
            get { return shown; }
            set { shown = value; }
        }

        public float fillAmount
        {
            get { return fill; }
            set { fill = Mathf.Clamp01(value); }
        }
    }

    public class Shadow : UIBehaviour
    {
    }

    public class Outline : Shadow
    {
    }
}
