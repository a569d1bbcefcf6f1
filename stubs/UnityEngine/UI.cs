// Stand-in of the Unity engine: the UnityEngine.UI components as state holders.
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        static Material _defaultMaterial;

        [SerializeField] Color _color = new Color(1f, 1f, 1f, 1f);
        [SerializeField] Material _material;

        public Color color { get => _color; set => _color = value; }
        public Material material { get => _material ?? defaultMaterial; set => _material = value; }
        public Material defaultMaterial => _defaultMaterial ?? (_defaultMaterial = new Material { name = "Default UI Material" });
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite _sprite;
        [SerializeField] float _fillAmount = 1f;

        public Sprite sprite { get => _sprite; set => _sprite = value; }
        public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }
    }

    public class Text : Graphic
    {
        [SerializeField] string _text = "";

        public string text { get => _text; set => _text = value; }
    }

    public class Selectable : MonoBehaviour
    {
        [SerializeField] bool _interactable = true;
        [SerializeField] Image _image;

        public bool interactable { get => _interactable; set => _interactable = value; }
        public Image image { get => _image; set => _image = value; }
        /// <summary>
        /// Only the flag is read, while Unity also returns false when an enclosing CanvasGroup
        /// blocks interaction.
        /// </summary>
        public bool IsInteractable() => _interactable;
    }

    /// <summary>
    /// Unlike Unity's Button, this one has no onClick event.
    /// </summary>
    public class Button : Selectable { }

    public class Toggle : Selectable
    {
        [SerializeField] bool _isOn;

        public bool isOn { get => _isOn; set => _isOn = value; }
    }

    public class ToggleGroup : MonoBehaviour { }

    public class GraphicRaycaster : MonoBehaviour { }

    public class ScrollRect : MonoBehaviour { }

    public class GridLayoutGroup : MonoBehaviour
    {
        [SerializeField] Vector2 _cellSize = new Vector2(100f, 100f);
        [SerializeField] Vector2 _spacing;

        public Vector2 cellSize { get => _cellSize; set => _cellSize = value; }
        public Vector2 spacing { get => _spacing; set => _spacing = value; }
    }
}
