// A plain stand-in for the Unity engine, written for this project: the UI pieces the scripts use,
// UnityEvents, the drag interfaces and TextMeshPro's text and input field. Text shown on screen
// is printed when it changes.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public float scaleFactor = 1f;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.UI
{
    public class Slider : Behaviour
    {
        public float maxValue = 1f;
        /// <summary>
        /// A plain field here, so it is never clamped; Unity's Slider clamps value to its
        /// minValue..maxValue range in the setter and raises onValueChanged when it changes.
        /// </summary>
        public float value;
    }

    public class Button : Behaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        /// <summary>Pointer movement since the last event, in screen pixels.</summary>
        public Vector2 delta;
    }

    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace TMPro
{
    using UnityEngine;

    public abstract class TMP_Text : Behaviour
    {
        string content = "";
        public Color color;

        public string text
        {
            get => content;
            set
            {
                if (content == (value ?? "")) return;
                content = value ?? "";
                if (gameObject.activeInHierarchy) EngineHost.Show($"[text] {name}: {content}");
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Behaviour
    {
        string content = "";
        public bool interactable = true;
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public UnityEvent<string> onSelect = new UnityEvent<string>();
        public UnityEvent<string> onDeselect = new UnityEvent<string>();
        public UnityEvent<string> onSubmit = new UnityEvent<string>();

        /// <summary>Every change is shown and sent to onValueChanged.</summary>
        public string text
        {
            get => content;
            set
            {
                if (content == (value ?? "")) return;
                content = value ?? "";
                if (gameObject.activeInHierarchy) EngineHost.Show($"[input] {name}: {content}");
                onValueChanged.Invoke(content);
            }
        }

        /// <summary>Selects a shown, interactable field, so typing goes on in it.</summary>
        public void ActivateInputField()
        {
            if (interactable && gameObject.activeInHierarchy) onSelect.Invoke(content);
        }
    }
}
