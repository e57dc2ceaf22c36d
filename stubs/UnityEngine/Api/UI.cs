// Stand-in for Unity's UnityEngine.UI components and UnityEngine.EventSystems.UIBehaviour (headless engine; see README "Stand-ins").
// Plain components: nothing is drawn, values are kept and the events fire as in Unity
// (Toggle.isOn and InputField.text only when the value changes).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => enabled && gameObject.activeInHierarchy;
    }
}

namespace UnityEngine.UI
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        string current = "";
        public string text { get => current; set => current = value ?? ""; }
        public int fontSize = 14;
    }

    public class Image : MaskableGraphic
    {
        float fill = 1f;
        public Sprite sprite;
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class Shadow : UIBehaviour
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance = new Vector2(1f, -1f);
        public bool useGraphicAlpha = true;
    }

    public class Outline : Shadow { }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public virtual bool IsInteractable() => interactable;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        // Host API: a player's click; like Unity's, it does nothing on an inactive or non-interactable button.
        public bool Press()
        {
            if (!IsActive() || !IsInteractable()) return false;
            onClick.Invoke();
            return true;
        }
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        bool on;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => on;
            set { if (on == value) return; on = value; onValueChanged.Invoke(value); }
        }

        // Host API: a player's click flips the toggle, unless inactive or not interactable.
        public bool Press()
        {
            if (!IsActive() || !IsInteractable()) return false;
            isOn = !isOn;
            return true;
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        string current = "";
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public string text
        {
            get => current;
            set { string v = value ?? ""; if (current == v) return; current = v; onValueChanged.Invoke(v); }
        }
    }

    // Lays out the active RectTransform children by their sizeDelta; only the horizontal pass is used.
    public abstract class LayoutGroup : UIBehaviour
    {
        protected readonly List<RectTransform> rectChildren = new List<RectTransform>();
        public float preferredWidth { get; protected set; }

        public virtual void CalculateLayoutInputHorizontal()
        {
            rectChildren.Clear();
            foreach (Transform child in transform)
                if (child is RectTransform r && child.gameObject.activeInHierarchy) rectChildren.Add(r);
        }

        public abstract void SetLayoutHorizontal();
    }

    // Children side by side from the group's left edge, spacing apart.
    public class HorizontalLayoutGroup : LayoutGroup
    {
        public float spacing;

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            float w = 0f;
            foreach (RectTransform r in rectChildren) w += r.sizeDelta.x;
            preferredWidth = w + spacing * Math.Max(0, rectChildren.Count - 1);
        }

        public override void SetLayoutHorizontal()
        {
            RectTransform self = transform as RectTransform;
            float x = self == null ? 0f : -self.sizeDelta.x * self.pivot.x;
            foreach (RectTransform r in rectChildren)
            {
                r.anchoredPosition = new Vector2(x + r.sizeDelta.x * r.pivot.x, r.anchoredPosition.y);
                x += r.sizeDelta.x + spacing;
            }
        }
    }
}
