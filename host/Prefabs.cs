// The prefabs that the first scene's objects refer to: loading screen, settings menu with its pages, dialogs
// and the list buttons the selection dialogs fill in.
using System;
using Falcon.UI;
using Rewired.UI.ControlMapper;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.Scenery;

namespace Host
{
    internal static class Prefabs
    {
        static LoadingScreen s_LoadingScreen;
        static SettingsMenu s_SettingsMenu;
        static DialogDontShowThisAgain s_DontShowAgain;

        public static LoadingScreen LoadingScreen => s_LoadingScreen ??= Prefab(() =>
        {
            LoadingScreen screen = Canvas("LoadingScreen").gameObject.AddComponent<LoadingScreen>();
            Animation animation = screen.gameObject.AddComponent<Animation>();
            animation.AddClip(new AnimationClip { name = "LoadingOpen", length = 0.5f }, "LoadingOpen");
            animation.AddClip(new AnimationClip { name = "LoadingClose", length = 0.5f }, "LoadingClose");
            Set(screen, "Animation", animation);
            return Furnish(screen);
        });

        public static SettingsMenu SettingsMenu => s_SettingsMenu ??= Prefab(() =>
        {
            SettingsMenu menu = Canvas("SettingsMenu").gameObject.AddComponent<SettingsMenu>();
            Set(menu, "systemPrefab", Page<SettingsPageSystem>());
            Set(menu, "gameplayPrefab", Page<SettingsPageGameplay>());
            Set(menu, "cameraPrefab", Page<SettingsPageCamera>());
            Set(menu, "audioPrefab", Page<SettingsPageAudio>());
            Set(menu, "controlsPrefab", Page<SettingsPageControls>());
            return Furnish(menu);
        });

        // A settings page: its sliders, buttons and selectors ("Off"/"On" until the page sets its values).
        static RectTransform Page<T>() where T : Component
        {
            T page = Object(typeof(T).Name, null, typeof(RectTransform), typeof(T)).GetComponent<T>();
            foreach (var f in typeof(T).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
            {
                if (f.FieldType == typeof(SettingsSelector))
                    f.SetValue(page, Selector(f.Name, page.transform));
                else if (f.FieldType == typeof(BindingsHandler))
                    f.SetValue(page, BindingsScreen());
            }
            Furnish(page);
            return (RectTransform)page.transform;
        }

        static SettingsSelector Selector(string name, Transform parent)
        {
            SettingsSelector selector = Add<SettingsSelector>(name, parent);
            selector.Values.AddRange(new[] { "Off", "On" });
            Set(selector, "DotPrefab", Prefab(() => Object("Dot", null, typeof(Image))));
            return Furnish(selector);
        }

        public static BindingsHandler BindingsScreen() => Prefab(() =>
        {
            BindingsHandler handler = Canvas("BindingsScreen").gameObject.AddComponent<BindingsHandler>();
            Set(handler, "mapper", Add<ControlMapper>("ControlMapper", handler.transform));
            return handler;
        });

        public static DialogDontShowThisAgain DontShowAgainDialog => s_DontShowAgain ??= Prefab(() =>
            Furnish(Canvas("DialogDontShowThisAgain").gameObject.AddComponent<DialogDontShowThisAgain>()));

        // A button of a list dialog, with its label.
        public static Button ListButton(string name) => Prefab(() => GameEssentials.Button(name, null));
    }
}
