// Stand-in for Unity's UI and 2D rendering (UnityEngine, UnityEngine.UI): written for this project, only the members its scripts call.
// Nothing is drawn: these components hold the state the scripts set and read.

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    // An image asset; the host makes one with `new Sprite()` (Unity's come from textures).
    public class Sprite : Object { }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = Vector2.one;
        public Sprite sprite { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }
}
