// Stand-in for Unity's engine: the UI parts that the scripts use. Nothing is drawn.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        Material own;

        public Color color = new(1f, 1f, 1f, 1f);
        public RectTransform rectTransform => transform as RectTransform;
        public Material material { get => own ??= new Material(); set => own = value; }
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class RawImage : Graphic
    {
        public Texture texture;
        public Rect uvRect = new(0f, 0f, 1f, 1f);
    }

    public class InputField : MonoBehaviour
    {
        internal bool focused;
        string value = "";

        // A null text becomes "", as in Unity.
        public string text { get => value; set => this.value = value ?? ""; }
        public bool interactable = true;

        public bool IsActive() => enabled && gameObject.activeInHierarchy;
        public void ActivateInputField() => focused = true;
        public void DeactivateInputField() => focused = false;
        public void Select() => focused = true;
        public void MoveTextEnd(bool shift) { }
    }
}

namespace UnityEngine.EventSystems
{
    // Nothing is drawn, so no UI is ever under a pointer.
    public class EventSystem
    {
        public static EventSystem current { get; } = new EventSystem();

        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;
    }
}
