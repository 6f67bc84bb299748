// Stand-in for UnityEngine.UI (Unity's uGUI): the controls hold their values; Button.onClick is a UnityEvent, so a click is onClick.Invoke().
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultMaterial;
        private Material _material;
        private Color _color = Color.white;

        public static Material defaultGraphicMaterial => s_DefaultMaterial ?? (s_DefaultMaterial = new Material { name = "Default UI Material" });
        public virtual Color color { get => _color; set => _color = value; }
        // As in Unity, an unset (or null) material reads as the default UI material.
        public virtual Material material { get => _material ?? defaultGraphicMaterial; set => _material = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        private string _text = "";

        public virtual string text { get => _text; set => _text = value ?? ""; }
        public int fontSize { get; set; } = 14;
        // No font is rendered here: a plain estimate of half the font size per character.
        public virtual float preferredWidth => _text.Length * fontSize * 0.5f;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }

        // The rect takes the sprite's pixel size (at the reference 100 pixels per unit).
        public override void SetNativeSize()
        {
            if (sprite != null && rectTransform != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public class Selectable : UIBehaviour
    {
        private Graphic _targetGraphic;

        public bool interactable { get; set; } = true;
        public virtual bool IsInteractable() => interactable;

        // In a prefab the target graphic is the Image on the control's own object: the stand-in finds or adds it.
        public Graphic targetGraphic
        {
            get => _targetGraphic ?? (_targetGraphic = GetComponent<Graphic>() ?? gameObject.AddComponent<Image>());
            set => _targetGraphic = value;
        }

        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        // A pointer click on an active, interactable button invokes onClick, as in Unity.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; }
    }

    public class Slider : Selectable
    {
        private float _min, _max = 1f, _value;

        public float minValue { get => _min; set { _min = value; this.value = _value; } }
        public float maxValue { get => _max; set { _max = value; this.value = _value; } }
        // Clamped into [minValue, maxValue], as in Unity.
        public virtual float value { get => _value; set => _value = Mathf.Clamp(value, _min, _max); }
    }

    public class InputField : Selectable
    {
        private string _text = "";
        public string text { get => _text; set => _text = value ?? ""; }
    }

    public class Dropdown : Selectable
    {
        public int value { get; set; }
    }

    public class ScrollRect : UIBehaviour
    {
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public float horizontalNormalizedPosition { get; set; }
        public float verticalNormalizedPosition { get; set; }
    }

    public abstract class LayoutGroup : UIBehaviour { }
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup { }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit { get; set; }

        public virtual void SetLayoutHorizontal() => Fit(0, horizontalFit);

        // Unconstrained leaves the size alone; otherwise the rect takes the min size (0: nothing here sets a minimum) or the preferred size.
        private void Fit(int axis, FitMode fit)
        {
            var rt = transform as RectTransform;
            if (fit == FitMode.Unconstrained || rt == null) return;
            float size = fit == FitMode.MinSize ? 0f : LayoutUtility.GetPreferredSize(rt, axis);
            var delta = rt.sizeDelta;
            if (axis == 0) delta.x = size; else delta.y = size;
            rt.sizeDelta = delta;
        }
    }

    public static class LayoutUtility
    {
        // The preferred size of a Text on the rect, otherwise the rect's own size along the axis (0 horizontal, 1 vertical).
        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            var text = rect.GetComponent<Text>();
            if (axis == 0) return text != null ? text.preferredWidth : rect.rect.width;
            return text != null ? text.fontSize * 1.2f : rect.rect.height;
        }
    }
}
