using System.Collections;
using Daltavio.Processes;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Scripts.Processes
{
    public class LoadSceneProcess : Process
    {
        private readonly string m_SceneName;

        public LoadSceneProcess(string sceneName) : base($"Load Scene: {sceneName}")
        {
            m_SceneName = sceneName;
        }

        protected override IEnumerator ProcessFunc()
        {
            // Check if the scene is already loaded
            var currentScene = SceneManager.GetSceneByName(m_SceneName);
            // An already loaded copy is unloaded first, so the additive load below does not leave
            // two instances of the scene open.
            if (currentScene.IsValid() && currentScene.isLoaded)
            {
                // Unload the scene if it's already loaded
                yield return SceneManager.UnloadSceneAsync(currentScene);
            }

            ChangeProgress(0.1f);

            // Start loading the scene in additive mode
            var asyncOperation = SceneManager.LoadSceneAsync(m_SceneName, LoadSceneMode.Additive);

            // Let the scene activate as soon as it is loaded
            asyncOperation.allowSceneActivation = true;

            // Wait until the scene is fully loaded
            yield return asyncOperation;

            ChangeProgress(0.2f);

            // The scene is fetched again because the earlier struct referred to the unloaded copy
            // or to no scene. Making it active sends objects created later into it.
            currentScene = SceneManager.GetSceneByName(m_SceneName);
            SceneManager.SetActiveScene(currentScene);

            ChangeProgress(1f);
        }
    }
}
