// Stand-in for the Unity engine: the UI components (UnityEngine.UI, TMPro) and pointer events (UnityEngine.EventSystems).
using System;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
        public Image image { get; set; }

        /// <summary>False when this, or a CanvasGroup on it or above it, is not interactable.</summary>
        public bool IsInteractable()
        {
            // Each call walks every CanvasGroup up to the root, with no ignoreParentGroups to stop
            // the walk as Unity's CanvasGroup has.
            for (Transform t = transform; t != null; t = t.parent)
                if (t.GetComponent<CanvasGroup>() is { interactable: false }) return false;
            return interactable;
        }
    }

    public class Button : Selectable
    {
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            private Action listeners;

            public void AddListener(Action call) => listeners += call;
            public void RemoveAllListeners() => listeners = null;
            public void Invoke() => listeners?.Invoke();
        }
    }

    public class Image : Behaviour
    {
        private Sprite shown;

        public float fillAmount { get; set; } = 1f;

        public Sprite sprite
        {
            get => shown;
            set
            {
                if (value != null && value != shown) Console.WriteLine($"[{name}] {value.name}");
                shown = value;
            }
        }
    }

    public class RawImage : Behaviour
    {
        public Texture texture { get; set; }
    }
}

namespace TMPro
{
    public abstract class TMP_Text : Behaviour
    {
        private string shown;

        public Color color { get; set; } = Color.white;

        public string text
        {
            get => shown;
            set
            {
                if (!string.IsNullOrEmpty(value) && value != shown) Console.WriteLine($"[{name}] {value}");
                shown = value;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}
