/*
 * Creates scenes keyed by name and tracks the current scene.
 */
using System.Collections.Generic;

using LightInject;

namespace Akytos
{
    class SceneManager : ISceneManager
    {
        private readonly IServiceContainer serviceContainer;
        private readonly Dictionary<string, Scene> loadedScenes;

        public SceneManager(IServiceContainer serviceContainer)
        {
            this.serviceContainer = serviceContainer;
            loadedScenes = new Dictionary<string, Scene>();
        }

        public Scene CurrentScene { get; private set; }

        public Scene CreateScene(string name)
        {
            // The scene is built before the duplicate check, so on a repeated name this new one is
            // discarded and the existing scene is returned.
            var scene = new Scene(name, serviceContainer);
            if(loadedScenes.ContainsKey(name))
            {
                Debug.LogWarning($"A scene with name '{name}' is already registered.");
                return loadedScenes[name];
            }

            loadedScenes.Add(name, scene);
            // Only the first created scene becomes current; later scenes leave it unchanged.
            CurrentScene ??= scene;

            return scene;
        }
    }
}
