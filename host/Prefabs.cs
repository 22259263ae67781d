// The prefabs that the first scene's objects refer to: loading screen, settings menu with its pages, dialogs
// and the list buttons the selection dialogs fill in.
using System;
using System.Collections.Generic;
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
            // Opening shows the screen's canvas; closing hides it as the clip ends.
            AnimationClip open = new AnimationClip { name = "LoadingOpen", length = 0.5f };
            open.SetCurve("", typeof(Canvas), "m_Enabled", new AnimationCurve(new Keyframe(0f, 1f)));
            AnimationClip close = new AnimationClip { name = "LoadingClose", length = 0.5f };
            close.SetCurve("", typeof(Canvas), "m_Enabled", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.49f, 1f), new Keyframe(0.5f, 0f)));
            animation.AddClip(open, open.name);
            animation.AddClip(close, close.name);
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

        // A settings page: its sliders with their inspector ranges, buttons, and selectors with the values the page
        // does not set itself ("Off"/"On" for the rest until the page sets its values).
        static RectTransform Page<T>() where T : Component
        {
            T page = Object(typeof(T).Name, null, typeof(RectTransform), typeof(T)).GetComponent<T>();
            foreach (var f in typeof(T).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
            {
                if (f.FieldType == typeof(SettingsSelector))
                    f.SetValue(page, Selector(f.Name, page.transform, SelectorValues.TryGetValue(f.Name, out string[] values) ? values : new[] { "Off", "On" }));
                else if (f.FieldType == typeof(Slider))
                {
                    Slider slider = Add<Slider>(f.Name, page.transform);
                    (slider.minValue, slider.maxValue, slider.wholeNumbers) = SliderRanges.TryGetValue(f.Name, out var range) ? range : (0f, 100f, true);
                    f.SetValue(page, slider);
                }
                else if (f.FieldType == typeof(BindingsHandler))
                    f.SetValue(page, BindingsScreen());
            }
            Furnish(page);
            return (RectTransform)page.transform;
        }

        // Slider ranges (min, max, whole numbers) as set in the pages' inspectors; the audio page's sliders are
        // percentages (the default). The camera page narrows its field-of-view ranges itself.
        static readonly Dictionary<string, (float, float, bool)> SliderRanges = new()
        {
            ["CameraShakeSlider"] = (0f, 100f, true), ["LookSpeedSlider"] = (30f, 300f, true), ["MouseSensSlider"] = (0.1f, 10f, false),
            ["SmoothingSlider"] = (1f, 30f, true), ["CockpitFOVSlider"] = (1f, 179f, false), ["ExternalFOVSlider"] = (1f, 179f, false),
            ["QuickZoomFOVSlider"] = (1f, 179f, false), ["StickCurveSlider"] = (1f, 3f, false), ["RudderCurveSlider"] = (1f, 3f, false),
            ["MouseCurveSlider"] = (1f, 3f, false), ["ThrottleSpeedSlider"] = (0.5f, 5f, false),
            ["HorizontalSensitivitySlider"] = (0.1f, 10f, false), ["VerticalSensitivitySlider"] = (0.1f, 10f, false),
            ["HudScaleSlider"] = (50f, 150f, true), ["FPSLimitSlider"] = (30f, 240f, true),
        };

        // Values of the selectors whose page reads an index but never fills the list.
        static readonly Dictionary<string, string[]> SelectorValues = new()
        {
            ["FullscreenSelector"] = new[] { "Fullscreen", "Borderless Window", "Windowed" },
            ["AntiAliasingSelector"] = new[] { "Off", "2x MSAA", "4x MSAA", "8x MSAA" },
        };

        // A selector shows its value under its own name, between buttons "<name>Left" and "<name>Right".
        static SettingsSelector Selector(string name, Transform parent, string[] values)
        {
            SettingsSelector selector = Add<SettingsSelector>(name, parent);
            selector.Values.AddRange(values);
            Button left = Add<Button>(name + "Left", selector.transform);
            Label(left.transform, "<");
            selector.Label = Add<TextMeshProUGUI>(name, selector.transform);
            Button right = Add<Button>(name + "Right", selector.transform);
            Label(right.transform, ">");
            Set(selector, "LeftButton", left);
            Set(selector, "RightButton", right);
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
