// Stands in for the Unity engine (UnityEngine.dll): the UI. A plain replacement written for this project, not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : UnityEngine.MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public abstract class Graphic : UIBehaviour
    {
        private Material m_Material;

        // Never null: a graphic with none assigned gets a material of its own on first read.
        public virtual Material material
        {
            get => m_Material ?? (m_Material = new Material());
            set => m_Material = value;
        }

        public virtual Color color { get; set; } = new Color(1, 1, 1, 1);
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        private string m_Text = "";
        private UnityEngine.TextGenerator generator;

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }

        public UnityEngine.TextGenerator cachedTextGenerator => generator ?? (generator = new UnityEngine.TextGenerator(this));
    }

    public class Image : MaskableGraphic
    {
    }

    public class RawImage : MaskableGraphic
    {
    }

    public class Selectable : UIBehaviour
    {
    }

    // value stays within minValue..maxValue, also when the limits change.
    public class Slider : Selectable
    {
        private float m_MinValue;
        private float m_MaxValue = 1f;
        private float m_Value;

        public float minValue
        {
            get => m_MinValue;
            set
            {
                m_MinValue = value;
                this.value = m_Value;
            }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set
            {
                m_MaxValue = value;
                this.value = m_Value;
            }
        }

        public virtual float value
        {
            get => m_Value;
            set => m_Value = Math.Max(m_MinValue, Math.Min(m_MaxValue, value));
        }
    }

    public class Scrollbar : Selectable
    {
        private float m_Value;

        public float value
        {
            get => m_Value;
            set => m_Value = Math.Max(0f, Math.Min(1f, value));
        }
    }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; } = true;
    }

    // characterLimit 0 means no limit; a longer text is cut to the limit.
    public class InputField : Selectable
    {
        private string m_Text = "";
        private int m_CharacterLimit;

        public string text
        {
            get => m_Text;
            set
            {
                m_Text = value ?? "";
                if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit)
                    m_Text = m_Text.Substring(0, m_CharacterLimit);
            }
        }

        public int characterLimit
        {
            get => m_CharacterLimit;
            set
            {
                m_CharacterLimit = Math.Max(0, value);
                text = m_Text;
            }
        }
    }
}

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases()
        {
        }
    }

    // Lays no glyphs out: its text's lines are the ones its line breaks make.
    public sealed class TextGenerator
    {
        private readonly UnityEngine.UI.Text owner;

        internal TextGenerator(UnityEngine.UI.Text owner)
        {
            this.owner = owner;
        }

        public int lineCount => owner.text.Length == 0 ? 0 : owner.text.Split('\n').Length;
    }
}
