// A stand-in for the Unity engine's UI, events, scenes and TextMeshPro: only what the scripts in src/ and the start call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke() => calls.ToList().ForEach(call => call());

        // A listener on an object of a copied tree points at that object's copy, as Unity's persistent calls do.
        internal UnityEvent Copy(Dictionary<Object, Object> map)
        {
            var copy = new UnityEvent();
            foreach (var call in calls)
                copy.calls.Add(call.Target is Object o && map.TryGetValue(o, out var target)
                    ? (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, call.Method) : call);
            return copy;
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Component { public Sprite sprite { get; set; } }
    public class Slider : Component { public float value { get; set; } }
    public class Button : Component { public Events.UnityEvent onClick { get; set; } = new Events.UnityEvent(); }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Component
    {
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Hands the loaded scene's name on, so that the start builds that scene.
        public static event Action<string> sceneLoaded;

        public static void LoadScene(string sceneName)
        {
            // Roots go and sceneLoaded runs at once; Unity finishes loading a scene on the next
            // frame.
            foreach (var g in GameObject.all.Where(g => !g.kept && g.transform.parent == null).ToList()) Object.Destroy(g);
            sceneLoaded?.Invoke(sceneName);
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component { public string text { get; set; } }
}
