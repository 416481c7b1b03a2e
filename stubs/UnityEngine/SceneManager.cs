// Stand-in for the Unity engine: scene loading. No scene files are built into this program, so loading a scene
// by name empties the current one as the engine does (every root GameObject not kept with DontDestroyOnLoad is
// destroyed) and the named scene starts empty.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            foreach (Object o in Object.FindObjectsOfType(typeof(GameObject)))
            {
                GameObject go = (GameObject)o;
                if (go.transform.parent == null && !go._dontDestroyOnLoad)
                {
                    Object.Destroy(go);
                }
            }
            Debug.Log("LoadScene: " + sceneName);
        }
    }
}
