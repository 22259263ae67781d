using System;
using System.Collections.Generic;
using System.Reflection;
using Cysharp.Threading.Tasks;
using Falcon.UI;
using Rewired.UI.ControlMapper;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;
using Object = UnityEngine.Object;

namespace Falcon.Tests
{
    // The game's async flows (awaits on conditions, delays, scene loads) driven by frames.
    public class AsyncTests
    {
        static void Wire(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

        static List<string> CaptureExceptions()
        {
            var logged = new List<string>();
            Application.logMessageReceived += (text, stack, type) =>
            {
                if (type == LogType.Exception) logged.Add(text);
            };
            return logged;
        }

        // The bindings screen prefab as the pause menu and the controls page instantiate it.
        static BindingsHandler BindingsPrefab() => Player.CreateAsset(() =>
        {
            var handler = new GameObject("BindingsScreen").AddComponent<BindingsHandler>();
            var mapper = new GameObject("ControlMapper").AddComponent<ControlMapper>();
            mapper.transform.SetParent(handler.transform);
            Wire(handler, "mapper", mapper);
            return handler;
        });

        [Fact]
        public void BindingsScreenStaysOpenUntilTheMapperClosesThenRemovesItself()
        {
            Player.Reset();
            BindingsHandler prefab = BindingsPrefab();
            Player.RegisterScene("Menu", () => new GameObject("Camera"));
            Player.LoadFirstScene("Menu");

            BindingsHandler screen = Object.Instantiate(prefab);
            ControlMapper mapper = screen.GetComponentInChildren<ControlMapper>();
            UniTask run = screen.RunBindingsScreen();
            Assert.True(mapper.isOpen);

            Player.RunSeconds(2f);
            Assert.False(run.GetAwaiter().IsCompleted);
            Assert.True(screen != null);

            mapper.Close(true);
            Player.Frame();
            Assert.True(run.GetAwaiter().IsCompleted);
            Assert.True(screen == null);
            Assert.False(prefab.GetComponentInChildren<ControlMapper>().isOpen);
        }

        [Fact]
        public void DestroyingTheBindingsScreenEndsItsWaitAsCancelledWithoutAnError()
        {
            Player.Reset();
            BindingsHandler prefab = BindingsPrefab();
            Player.RegisterScene("Menu", () => new GameObject("Camera"));
            Player.LoadFirstScene("Menu");
            List<string> exceptions = CaptureExceptions();

            BindingsHandler screen = Object.Instantiate(prefab);
            UniTask run = screen.RunBindingsScreen();
            run.Forget();
            Player.RunFrames(5);

            Object.Destroy(screen.gameObject);
            Player.RunFrames(2);
            Assert.True(run.GetAwaiter().IsCompleted);
            Assert.Throws<OperationCanceledException>(() => run.GetAwaiter().GetResult());
            Assert.Empty(exceptions);
        }
    }
}
