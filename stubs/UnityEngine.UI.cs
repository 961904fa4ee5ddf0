// Stand-in for Unity's UI components (UnityEngine.UI), the scene manager
// (UnityEngine.SceneManagement) and the event system (UnityEngine.EventSystems):
// plain data holders with the members the game's scripts call.
namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        /// <summary>
        /// Does nothing here; Unity sizes the RectTransform to the sprite's pixel size.
        /// </summary>
        public void SetNativeSize() { }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = string.Empty;
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public float lineSpacing { get; set; } = 1f;
        public TextAnchor alignment { get; set; }
        public int resizeTextMaxSize { get; set; } = 40;
    }

    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable { }

    public class Slider : Selectable
    {
        public float value { get; set; }
    }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName) { return Engine.LoadSceneAsync(sceneName); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        public static EventSystem current { get; internal set; } = new EventSystem();
        public GameObject currentSelectedGameObject { get; set; }
    }
}
