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
        public virtual Material material
        {
            get => null;
            set
            {
            }
        }

        public virtual Color color
        {
            get => default;
            set
            {
            }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public virtual string text
        {
            get => null;
            set
            {
            }
        }

        public UnityEngine.TextGenerator cachedTextGenerator => null;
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

    public class Slider : Selectable
    {
        public float minValue
        {
            get => 0;
            set
            {
            }
        }

        public float maxValue
        {
            get => 0;
            set
            {
            }
        }

        public virtual float value
        {
            get => 0;
            set
            {
            }
        }
    }

    public class Scrollbar : Selectable
    {
        public float value
        {
            get => 0;
            set
            {
            }
        }
    }

    public class Toggle : Selectable
    {
        public bool isOn
        {
            get => false;
            set
            {
            }
        }
    }

    public class InputField : Selectable
    {
        public string text
        {
            get => null;
            set
            {
            }
        }

        public int characterLimit
        {
            get => 0;
            set
            {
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

    public sealed class TextGenerator
    {
        public int lineCount => 0;
    }
}
