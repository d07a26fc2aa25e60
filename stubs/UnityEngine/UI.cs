// Stand-in for Unity's UI package (UnityEngine.UI) and UnityEngine.Events: texts, images, buttons,
// sliders and their events. Nothing is drawn; the host points, clicks and slides.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<Action> listeners = new List<Action>();

        public void AddListener(Action call) { listeners.Add(call); }
        public void Invoke() { foreach (Action call in listeners.ToArray()) call(); }
    }

    public class UnityEvent<T> : UnityEventBase
    {
        readonly List<Action<T>> listeners = new List<Action<T>>();

        public void AddListener(Action<T> call) { listeners.Add(call); }
        public void Invoke(T value) { foreach (Action<T> call in listeners.ToArray()) call(value); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public float alphaHitTestMinimumThreshold;
    }

    /// <summary>The pointer calls change its state, and each change calls DoStateTransition.</summary>
    public class Selectable : MonoBehaviour
    {
        protected enum SelectionState { Normal, Highlighted, Pressed }

        bool pointerInside;

        protected virtual void DoStateTransition(SelectionState state, bool instant) { }

        public void OnPointerEnter() { pointerInside = true; DoStateTransition(SelectionState.Highlighted, false); }
        public void OnPointerExit() { pointerInside = false; DoStateTransition(SelectionState.Normal, false); }
        public void OnPointerDown() { DoStateTransition(SelectionState.Pressed, false); }
        public virtual void OnPointerUp() { DoStateTransition(pointerInside ? SelectionState.Highlighted : SelectionState.Normal, false); }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>Releasing the pointer over the button clicks it.</summary>
        public override void OnPointerUp()
        {
            base.OnPointerUp();
            onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        public SliderEvent onValueChanged = new SliderEvent();
        float current;

        public float value
        {
            get { return current; }
            set
            {
                if (current == value) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

namespace UnityEngine.UIElements
{
    /// <summary>Namespace kept for src/'s using directive; src/ uses none of its types.</summary>
    public static class UIElementsNamespace { }
}

namespace UnityEngine.SocialPlatforms
{
    /// <summary>Namespace kept for src/'s using directive; src/ uses none of its types.</summary>
    public static class SocialPlatformsNamespace { }
}

namespace UnityEngine.Serialization
{
    /// <summary>Namespace kept for src/'s using directive; src/ uses none of its types.</summary>
    public static class SerializationNamespace { }
}
