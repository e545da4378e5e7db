// Stand-in for the Unity engine: UnityEngine.UI graphics, text, buttons, input field and layout groups (values kept, nothing drawn).
using System;
using System.Collections;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static Material defaultMaterial;
        CanvasRenderer m_CanvasRenderer;
        Material m_Material;
        int fadeId;

        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();

        public virtual Material material
        {
            get => m_Material ?? (defaultMaterial ?? (defaultMaterial = new Material((Shader)null) { name = "Default UI Material" }));
            set => m_Material = value;
        }

        public virtual void SetNativeSize() { }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null || m_CanvasRenderer.gameObject != gameObject) m_CanvasRenderer = GetComponent<CanvasRenderer>();
                if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                return m_CanvasRenderer;
            }
        }

        // Moves the CanvasRenderer alpha to the target over duration, one step each frame; a new fade
        // replaces a running one. An inactive graphic jumps to the target.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            int id = ++fadeId;
            float from = canvasRenderer.GetAlpha();
            if (from == alpha) return;
            if (duration <= 0 || !isActiveAndEnabled) canvasRenderer.SetAlpha(alpha);
            else StartCoroutine(Fade(id, from, alpha, duration, ignoreTimeScale));
        }

        IEnumerator Fade(int id, float from, float to, float duration, bool ignoreTimeScale)
        {
            for (float t = 0; t < duration;)
            {
                if (id != fadeId) yield break;
                t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                canvasRenderer.SetAlpha(Mathf.Lerp(from, to, t / duration));
                yield return null;
            }
            if (id == fadeId) canvasRenderer.SetAlpha(to);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }

        // Sprites loaded without pixels have no size, so they leave the rect alone.
        public override void SetNativeSize()
        {
            if (sprite == null || sprite.rect.width <= 0) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = sprite.rect.size;
        }

        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) => true;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        string m_Text = "";

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public int fontSize { get; set; } = 14;
        public float lineSpacing { get; set; } = 1;

        // Lines times line height; a line wraps when its characters (CJK full width, others half
        // width of the font size) exceed the rect width.
        public virtual float preferredHeight
        {
            get
            {
                float box = rectTransform != null ? rectTransform.rect.width : 0;
                int lines = 0;
                foreach (var line in m_Text.Split('\n'))
                {
                    float w = 0;
                    foreach (var c in line) w += c >= 0x2E80 ? fontSize : fontSize * 0.5f;
                    lines += box > 0 ? Math.Max(1, (int)Math.Ceiling(w / box)) : 1;
                }
                return lines * fontSize * lineSpacing;
            }
        }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        Graphic m_TargetGraphic;

        public bool interactable { get; set; } = true;

        // Like the editor, the graphic on the same object is the target unless one is set.
        public Graphic targetGraphic
        {
            get => m_TargetGraphic != null ? m_TargetGraphic : (m_TargetGraphic = GetComponent<Graphic>());
            set => m_TargetGraphic = value;
        }

        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }

        internal bool isPointerDown;

        /// <summary>
        /// Reads only the interactable flag; Unity also returns false when an enclosing CanvasGroup
        /// blocks interaction.
        /// </summary>
        public virtual bool IsInteractable() => interactable;
        /// <summary>
        /// Sets the flag for any pointer button and selects nothing, whereas Unity's Selectable
        /// ignores buttons other than the left one and also selects the object and runs its colour
        /// transition.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) => isPointerDown = true;
        public virtual void OnPointerUp(PointerEventData eventData) => isPointerDown = false;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }
    }

    public class InputField : Selectable
    {
        string m_Text = "";

        public string text { get => m_Text; set => m_Text = value ?? ""; }
        public SubmitEvent onEndEdit = new SubmitEvent();

        public class SubmitEvent : UnityEngine.Events.UnityEvent<string> { }
    }

    /// <summary>
    /// No child is arranged in this stub, while Unity's layout groups set the positions and sizes
    /// of child RectTransforms.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
