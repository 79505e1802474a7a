// The plain stand-in for the Unity engine, not Unity: UI text and scene loading.
namespace UnityEngine.UI {
    public class Text : Component { public string text; }
}

namespace UnityEngine.SceneManagement {
    public struct Scene { public string name; }

    public static class SceneManager {
        public static System.Collections.Generic.Dictionary<string, System.Action> builders = new(); // set by the host
        static Scene active;
        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName) {
            foreach (var o in Engine.scene.ToArray()) Object.Destroy(o);
            active.name = sceneName;
            builders[sceneName]();
        }
    }
}
