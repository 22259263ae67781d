// The stand-in's player loop: what the Unity player does around the game's scripts. The host registers
// the scenes and Resources assets (the build's content), loads the first scene and runs frames.
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine.Headless
{
    public static class Player
    {
        // Parts of the stand-in that take their turn in each frame (physics, rendering, input, async).
        internal static event Action EarlyUpdate;
        internal static event Action<float> PhysicsStep;
        internal static event Action AfterFixedUpdate;
        internal static event Action PreUpdate;
        internal static event Action AfterUpdate;
        internal static event Action AfterLateUpdate;
        internal static event Action Render;
        internal static event Action EndOfFrame;
        internal static event Action Resetting;

        public static bool QuitRequested => Application.QuitRequested;

        public static void RegisterScene(string name, Action build) => SceneRegistry.Builders.Add((name, build));

        public static void RegisterResource(string path, Func<Object> create) => Resources.Registered[path] = create;

        // Makes objects that live in no scene (prefabs, assets): they get no lifecycle calls until instantiated.
        public static T CreateAsset<T>(Func<T> create) => Resources.CreateAsset(create);

        // Loads a scene at once, as the player does with the first scene of the build.
        public static void LoadFirstScene(string name)
        {
            int index = SceneRegistry.Builders.FindIndex(b => b.name == name);
            if (index < 0) throw new ArgumentException($"Scene '{name}' is not registered.");
            MainThreadContext.Install();
            SceneData scene = new SceneData { name = name, buildIndex = index };
            SceneRegistry.Build(scene, SceneRegistry.Builders[index].build);
            SceneManager.SetActiveScene(new Scene(scene));
        }

        public static void RunFrames(int frames)
        {
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        public static void RunSeconds(float seconds) => RunFrames(Mathf.CeilToInt(seconds / Time.FrameLength));

        // Runs frames until the condition holds or the time (unscaled seconds) runs out; true when it held.
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!condition())
            {
                if (Time.unscaledTime >= end || QuitRequested) return false;
                Frame();
            }
            return true;
        }

        public static void Frame()
        {
            MainThreadContext.Install();
            Time.frameCount++;
            Time.unscaledDeltaTime = Time.FrameLength;
            Time.unscaledTime += Time.FrameLength;
            Time.deltaTime = Time.FrameLength * Time.timeScale;
            Time.time += Time.deltaTime;

            EarlyUpdate?.Invoke();
            SceneRegistry.Update();
            Lifecycle.RunStarts();

            float frameDelta = Time.deltaTime;
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-6f && Time.fixedDeltaTime > 0f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.fixedUnscaledTime += Time.fixedUnscaledDeltaTime;
                Time.inFixedTimeStep = true;
                Time.deltaTime = Time.fixedDeltaTime;
                Lifecycle.RunMessage(m => m.FixedUpdate);
                PhysicsStep?.Invoke(Time.fixedDeltaTime);
                Coroutines.Run(Coroutines.Phase.FixedUpdate);
                AfterFixedUpdate?.Invoke();
                Time.inFixedTimeStep = false;
            }
            Time.deltaTime = frameDelta;

            PreUpdate?.Invoke();
            Lifecycle.RunMessage(m => m.Update);
            MainThreadContext.Instance.RunPosted();
            Coroutines.Run(Coroutines.Phase.Update);
            AfterUpdate?.Invoke();
            Lifecycle.RunMessage(m => m.LateUpdate);
            AfterLateUpdate?.Invoke();
            Lifecycle.ProcessDestroyQueue();

            Render?.Invoke();

            Coroutines.Run(Coroutines.Phase.EndOfFrame);
            EndOfFrame?.Invoke();
            Lifecycle.ProcessDestroyQueue();
        }

        // Back to a blank player: no scenes, no registrations, time at zero, the random numbers from one seed
        // (tests start from here and repeat).
        public static void Reset()
        {
            Resetting?.Invoke();
            MainThreadContext.Install();
            MainThreadContext.Instance.Clear();
            SceneRegistry.Reset();
            SceneRegistry.Builders.Clear();
            Lifecycle.Reset();
            Coroutines.Reset();
            Resources.Reset();
            Time.Reset();
            Random.InitState(0);
            Application.QuitRequested = false;
        }
    }
}
