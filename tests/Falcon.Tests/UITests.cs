/*
 * Tests drive the game's dialogs, selectors, sliders, audio settings page and selectable
 * navigation through a headless player, the way a player would. Each test calls StartScene to
 * reset the player and load a scene holding an EventSystem, then builds a component on an inactive
 * root. Wire sets its fields by reflection, and the test then activates the root and clicks,
 * selects or moves. The test checks the text lines UserInterface reports and the values the
 * components return. Answer pumps frames until an awaited dialog result arrives, so the UniTask
 * continuations get a chance to run.
 */
using System.Collections.Generic;
using System.Reflection;
using Cysharp.Threading.Tasks;
using Falcon.Audio;
using Falcon.Game2;
using Falcon.Game2.UI;
using Falcon.ShapesUI;
using Falcon.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Headless;
using UnityEngine.UI;
using Xunit;

namespace Falcon.Tests
{
    // Menus and dialogs of the game driven as a player does: clicks, selection and moves through the event system.
    public class UITests
    {
        [Fact]
        public void ConfirmDialogAnswersWithTheButtonClicked()
        {
            // Every test starts from a reset player, so nothing built by an earlier test is still
            // in the scene.
            StartScene();
            GameObject root = Inactive("ConfirmDialog");
            ModalConfirmDialog dialog = root.AddComponent<ModalConfirmDialog>();
            Wire(dialog, "TitleText", Text(root, "Title"));
            Wire(dialog, "Confirm", Control<Button>(root, "Confirm", out _));
            Wire(dialog, "Deny", Control<Button>(root, "Deny", out _));

            // The root is never activated by the test, yet its lines appear, so ShowDialog is
            // expected to show the dialog itself. Five frames with no answer show that the task
            // waits for a click, not for time.
            UniTask<bool> answer = dialog.ShowDialog("Abandon the mission?", "Abandon", "Keep flying");
            Player.RunFrames(5);
            Assert.False(answer.GetAwaiter().IsCompleted);
            // Lines reports a plain text as "Name: text" and a control as "[Name] label", where
            // the label comes from the Label child that Control adds.
            Assert.Equal(new[] { "Title: Abandon the mission?", "[Confirm] Abandon", "[Deny] Keep flying" }, UserInterface.Lines());
            // Click finds a control here by its label text, and below by its object name; it
            // returns false when nothing clickable matches.
            Assert.True(UserInterface.Click("Abandon"));
            Assert.True(Answer(answer));
            // Answering also hides the dialog's root.
            Assert.False(root.activeSelf);

            // The next question starts afresh: the earlier answer's listeners are gone.
            answer = dialog.ShowDialog("Restart?", "Restart", "Cancel");
            Assert.True(UserInterface.Click("Deny"));
            Assert.False(Answer(answer));
        }

        [Fact]
        public void DontShowAgainDialogReturnsTheToggleWhenClosed()
        {
            StartScene();
            GameObject root = Inactive("DontShowAgain");
            DialogDontShowThisAgain dialog = root.AddComponent<DialogDontShowThisAgain>();
            Wire(dialog, "Header", Text(root, "Header"));
            Wire(dialog, "Text", Text(root, "Body"));
            Toggle toggle = Control<Toggle>(root, "DontShow", out _);
            Wire(dialog, "DontShowAgainToggle", toggle);
            Wire(dialog, "CloseButton", Control<Button>(root, "Close", out _));
            root.SetActive(true);

            // Unlike the confirm dialog, this one is activated by the test before it is run.
            UniTask<bool> answer = dialog.RunDontShotDialog("Head tracking", "Recentre with F12.");
            // Each click flips the toggle. After three clicks the test expects it on, and that
            // state is what closing returns.
            UserInterface.Click("DontShow");
            UserInterface.Click("DontShow");
            UserInterface.Click("DontShow");
            Assert.True(toggle.isOn);
            Player.RunFrames(3);
            // Toggling alone does not finish the dialog; only Close does.
            Assert.False(answer.GetAwaiter().IsCompleted);
            UserInterface.Click("Close");
            Assert.True(Answer(answer));
            // Destruction lands after a frame. Unity's overloaded == then reports the destroyed
            // component as null, which is why the check compares with == rather than calling
            // Assert.Null.
            Player.Frame();
            Assert.True(dialog == null);
        }

        [Fact]
        public void MultiSelectDialogPagesAndReturnsThePickOrTheDefault()
        {
            StartScene();
            GameObject root = Inactive("MultiSelect");
            MultiSelectDialog dialog = root.AddComponent<MultiSelectDialog>();
            Wire(dialog, "TitleText", Text(root, "Title"));
            Wire(dialog, "CancelButton", Control<Button>(root, "Cancel", out _));
            // The asset is the Button on the "Option" child, so each list entry is a clone of it
            // and shows as "[Option(Clone)]" in the lines.
            Wire(dialog, "SelectButtonPrefab", Player.CreateAsset(() => Control<Button>(new GameObject("Entry"), "Option", out _)));
            GameObject list = new GameObject("List");
            list.transform.SetParent(root.transform);
            Wire(dialog, "ListParent", list.transform);
            GameObject pager = new GameObject("Pager");
            pager.transform.SetParent(root.transform);
            // Wire needs the field name exactly as the component declares it. GetField returns
            // null for an unknown name, and the SetValue call then throws.
            Wire(dialog, "PageSelctorParent", pager);
            Wire(dialog, "NextPageButton", Control<Button>(pager, "Next", out _));
            Wire(dialog, "PreviousPageButton", Control<Button>(pager, "Previous", out _));
            Wire(dialog, "PageCounter", Text(pager, "Page"));
            // Two items per page over five aircraft gives three pages, counted as 01/03.
            Wire(dialog, "ItemsPerPage", 2);

            string[] aircraft = { "AV-8B", "F-16", "MiG-29", "Su-27", "Tornado" };
            UniTask<string> pick = dialog.ShowSelectionDialog("Aircraft", aircraft, "F-16");
            Player.Frame();
            Assert.Contains("Page: 01/03", UserInterface.Lines());
            // Tornado is the fifth item, so it sits on page 3 and cannot be clicked from page 1.
            Assert.False(UserInterface.Click("Tornado"));
            // Three clicks from page 1 would wrap back to page 1 if the pager wrapped. The
            // expected 03/03 means the last click does not move past the last page.
            for (int i = 0; i < 3; i++) UserInterface.Click("Next");
            Assert.Contains("Page: 03/03", UserInterface.Lines());
            // The counter updates at once, but the new page's entries are expected only after a
            // frame.
            Player.Frame();
            Assert.Contains("[Option(Clone)] Tornado", UserInterface.Lines());
            Assert.True(UserInterface.Click("Tornado"));
            Assert.Equal("Tornado", Answer(pick));

            // The same dialog is reused. Cancel returns the default given as the third argument.
            pick = dialog.ShowSelectionDialog("Aircraft", aircraft, "F-16");
            UserInterface.Click("Cancel");
            Assert.Equal("F-16", Answer(pick));
        }

        [Fact]
        public void DialogBoxButtonsRunTheCallbacksAndNegativeCloses()
        {
            StartScene();
            GameObject root = Inactive("DialogBox");
            DialogBox box = root.AddComponent<DialogBox>();
            Wire(box, "messageText", Text(root, "Message"));
            Wire(box, "affirmButton", Control<Button>(root, "Affirm", out TextMeshProUGUI affirmText));
            Wire(box, "affirmText", affirmText);
            Wire(box, "negButton", Control<Button>(root, "Neg", out TextMeshProUGUI negText));
            Wire(box, "negText", negText);
            root.SetActive(true);

            // The setters show their text at once; the lines below are read without running a
            // frame.
            box.Message = "Overwrite the save?";
            box.AffirmLabel = "Overwrite";
            box.NegLabel = "Cancel";
            int affirmed = 0;
            string messageWhenDenied = null;
            box.OnAffirmClicked = () => affirmed++;
            box.OnNegClicked = () => messageWhenDenied = box.Message;
            Assert.Equal(new[] { "Message: Overwrite the save?", "[Affirm] Overwrite", "[Neg] Cancel" }, UserInterface.Lines());

            Assert.True(UserInterface.Click("Affirm"));
            Player.Frame();
            Assert.Equal(1, affirmed);
            // Affirm runs its callback but leaves the box alive after a frame.
            Assert.True(box != null);

            box.ShowAffirmBox(false);
            // The hidden button is passed as an object rather than by name. Click must report it
            // as not clickable, and the callback count stays at 1.
            Assert.False(UserInterface.Click(box.transform.Find("Affirm").gameObject));
            Assert.Equal(1, affirmed);

            Assert.True(UserInterface.Click("Neg"));
            Player.Frame();
            // The negative callback still sees the message, so it runs before the box goes away.
            Assert.Equal("Overwrite the save?", messageWhenDenied);
            // After one frame the box is destroyed and nothing remains in the lines.
            Assert.True(box == null);
            Assert.Empty(UserInterface.Lines());
        }

        [Fact]
        public void NewVersionDialogHidesBehindTheChangelogUntilItCloses()
        {
            StartScene();
            // The stored version becomes the "from" side of the title, with the running
            // Application.version as the "to" side.
            GameSettings.OneTime = new OneTimeSettingsLocal { Version = "0.9" };
            GameObject root = Inactive("NewVersion");
            DialogNewVersion dialog = root.AddComponent<DialogNewVersion>();
            Wire(dialog, "Canvas", root.GetComponent<Canvas>());
            Wire(dialog, "Title", Text(root, "Title"));
            Wire(dialog, "ViewChangeLogButton", Control<Button>(root, "ViewChangeLog", out _));
            Wire(dialog, "ContinueButton", Control<Button>(root, "Continue", out _));
            GameObject viewer = Inactive("Changelog");
            DialogChangelog changelog = viewer.AddComponent<DialogChangelog>();
            Wire(changelog, "Header", Text(viewer, "Header"));
            Wire(changelog, "ChangelogText", Text(viewer, "Log"));
            Wire(changelog, "ScrollView", viewer.AddComponent<ScrollRect>());
            Wire(dialog, "ChangelogViewer", viewer);
            root.SetActive(true);

            dialog.OpenIfNecessary(false);
            Assert.True(dialog.IsOpen);
            Assert.Contains($"Title: NEW VERSION | <color=grey>0.9</color> => <color=white>v{Application.version}</color>", UserInterface.Lines());
            Assert.True(UserInterface.Click("ViewChangeLog"));
            Player.Frame();
            List<string> shown = UserInterface.Lines();
            Assert.Contains($"Header: Changelog Version {Application.version}", shown);
            Assert.DoesNotContain(shown, line => line.StartsWith("Title:") || line.StartsWith("[Continue]"));
            // While the changelog is shown, the new-version title and Continue are hidden and
            // cannot be clicked.
            Assert.False(UserInterface.Click("Continue"));

            // Deactivating the viewer counts as closing it. After a frame the dialog reports
            // closed and its root is inactive, but the root's Canvas must be left enabled.
            viewer.SetActive(false);
            Player.Frame();
            Assert.False(dialog.IsOpen);
            Assert.False(root.activeSelf);
            Assert.True(root.GetComponent<Canvas>().enabled);
        }

        [Fact]
        public void SettingsSelectorStepsThroughItsValuesAndWraps()
        {
            StartScene();
            GameObject root = Inactive("Quality");
            SettingsSelector selector = root.AddComponent<SettingsSelector>();
            selector.Values = new List<string> { "Low", "Medium", "High" };
            selector.Label = Text(root, "Label");
            GameObject dotBar = new GameObject("Dots");
            dotBar.transform.SetParent(root.transform);
            Wire(selector, "DotBar", dotBar.transform);
            // One dot per value is built under DotBar, three here.
            Wire(selector, "DotPrefab", Player.CreateAsset(() => new GameObject("Dot", typeof(Image))));
            Wire(selector, "RightButton", Control<Button>(root, "Right", out _));
            Wire(selector, "LeftButton", Control<Button>(root, "Left", out _));
            root.SetActive(true);
            List<int> picked = new List<int>();
            selector.OnValueSelectedIndex += picked.Add;

            Assert.Equal("Low", selector.Label.text);
            Assert.Equal(3, dotBar.transform.childCount);
            UserInterface.Click("Right");
            UserInterface.Click("Right");
            Assert.Equal("High", selector.Label.text);
            // The selected value's dot is white and every other dot is grey.
            Assert.Equal(new[] { Color.grey, Color.grey, Color.white }, Dots(dotBar));
            // Stepping right from the last value wraps to the first, and stepping left from the
            // first wraps to the last.
            UserInterface.Click("Right");
            Assert.Equal("Low", selector.Label.text);
            UserInterface.Click("Left");
            Assert.Equal("High", selector.Label.text);
            // Each step reports its new index: Low to Medium (1), to High (2), wrap to Low (0),
            // back to High (2).
            Assert.Equal(new[] { 1, 2, 0, 2 }, picked);

            // An unknown name leaves the selection where it was.
            selector.SetValueByName("Ultra");
            Assert.Equal(2, selector.SelectedIndex);
            // The Right button is created before the Left one, so it is the first Button found
            // under the root.
            selector.GetComponentInChildren<Button>().interactable = false;
            Assert.False(UserInterface.Click("Right"));
            Assert.Equal("High", selector.Label.text);
        }

        [Fact]
        public void SliderTextFollowsTheSliderWithinItsRange()
        {
            StartScene();
            GameObject root = Inactive("Volume");
            SyncTextToSlider sync = root.AddComponent<SyncTextToSlider>();
            Slider slider = Control<Slider>(root, "Slider", out _);
            // With whole numbers on, the slider steps by 1 per move across the range 0 to 100.
            slider.maxValue = 100f;
            slider.wholeNumbers = true;
            Wire(sync, "slider", slider);
            Wire(sync, "text", Text(root, "Value"));
            sync.Format = "0";
            sync.Suffix = "%";
            root.SetActive(true);
            float raised = -1f;
            slider.onValueChanged.AddListener(v => raised = v);

            UserInterface.Select(slider.gameObject);
            for (int i = 0; i < 3; i++) UserInterface.Move(MoveDirection.Right);
            Player.Frame();
            Assert.Equal(3f, raised);
            // The value 3 is formatted with "0" and gets the "%" suffix appended.
            Assert.Contains("Value: 3%", UserInterface.Lines());

            // The slider clamps 250 to its maximum of 100.
            slider.value = 250f;
            Player.Frame();
            Assert.Contains("Value: 100%", UserInterface.Lines());
            // No event is raised here, so raised stays at 100. The text still shows 42, because
            // the whole-number slider rounds 42.4 and the text follows the slider's value rather
            // than its event.
            slider.SetValueWithoutNotify(42.4f);
            Player.Frame();
            Assert.Equal(100f, raised);
            Assert.Contains("Value: 42%", UserInterface.Lines());
        }

        [Fact]
        public void AudioPageSlidersStartFromTheSettingsStepByKeysAndResetWithoutApplying()
        {
            StartScene();
            GameSettings.Audio = new AudioSettings { MasterVolume = 0.8f };
            GameObject root = Inactive("AudioPage");
            SettingsPageAudio page = root.AddComponent<SettingsPageAudio>();
            Dictionary<string, Slider> sliders = new Dictionary<string, Slider>();
            foreach (string name in new[] { "master", "cockpitFiltering", "explosions", "jetEngines", "vehicleEngines", "soundEffects", "weapons" })
            {
                Slider slider = Control<Slider>(root, name, out _);
                slider.maxValue = 100f;
                slider.wholeNumbers = true;
                Wire(page, name, slider);
                sliders[name] = slider;
            }
            root.SetActive(true);
            Player.Frame();
            // A master volume of 0.8 shows as 80 on a 0 to 100 slider. The test expects 50 for a
            // level the settings leave unset.
            Assert.Equal(80f, sliders["master"].value);
            Assert.Equal(50f, sliders["jetEngines"].value);
            Assert.Equal(0.8f, GameSettings.Audio.MasterVolume);

            UserInterface.Select(sliders["master"].gameObject);
            // Two left moves take 80 to 78, which is written back to the settings as 0.78.
            UserInterface.Move(MoveDirection.Left);
            UserInterface.Move(MoveDirection.Left);
            Assert.Equal(0.78f, GameSettings.Audio.MasterVolume, 4);

            // Defaults show on the sliders without being written back through them.
            page.ResetToDefaults();
            Assert.Equal(100f, sliders["master"].value);
            Assert.Equal(1f, GameSettings.Audio.MasterVolume);
            // The applied master level keeps the 0.78 set by the key moves.
            Assert.Equal(0.78f, AudioLevels.Master.Volume, 4);
        }

        [Fact]
        public void ShapesSelectablesNavigateToTheirNeighbours()
        {
            StartScene();
            ShapesUISelectable[] items = new ShapesUISelectable[3];
            for (int i = 0; i < items.Length; i++)
                items[i] = new GameObject("Item" + i).AddComponent<ShapesUISelectable>();
            items[0].NavigateDown = items[1];
            items[1].NavigateUp = items[0];
            items[1].NavigateRight = items[2];

            UserInterface.Select(items[0].gameObject);
            // Moves follow only the links that are set. Item1 has no left link and item2 has no up
            // link, so those moves leave the selection in place.
            UserInterface.Move(MoveDirection.Down);
            Assert.Same(items[1].gameObject, EventSystem.current.currentSelectedGameObject);
            UserInterface.Move(MoveDirection.Left);
            Assert.Same(items[1].gameObject, EventSystem.current.currentSelectedGameObject);
            UserInterface.Move(MoveDirection.Right);
            Assert.Same(items[2].gameObject, EventSystem.current.currentSelectedGameObject);
            UserInterface.Move(MoveDirection.Up);
            Assert.Same(items[2].gameObject, EventSystem.current.currentSelectedGameObject);
        }

        // The dialog's result, once it comes within a second of frames.
        static T Answer<T>(UniTask<T> task)
        {
            // The local function awaits the task and raises a flag. Forget starts it without
            // awaiting, and RunUntil pumps frames until the flag is set or a second passes,
            // failing the assert otherwise.
            T result = default;
            bool done = false;
            async UniTaskVoid Wait()
            {
                result = await task;
                done = true;
            }
            Wait().Forget();
            Assert.True(Player.RunUntil(() => done, 1f));
            return result;
        }

        static void StartScene()
        {
            // Reset clears the shared player. The registered scene supplies the EventSystem that
            // clicks, selection and moves go through.
            Player.Reset();
            Player.RegisterScene("Menu", () => new GameObject("EventSystem", typeof(EventSystem)));
            Player.LoadFirstScene("Menu");
        }

        // A root that wakes when set active, once its fields are wired, as a scene object does.
        static GameObject Inactive(string name)
        {
            // The root is deactivated right after creation, so components added to it do not wake
            // until the test activates it.
            GameObject root = new GameObject(name, typeof(RectTransform), typeof(Canvas));
            root.SetActive(false);
            return root;
        }

        static TextMeshProUGUI Text(GameObject parent, string name)
        {
            // The object's name becomes the prefix of its line, as in "Title: …".
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go.AddComponent<TextMeshProUGUI>();
        }

        static T Control<T>(GameObject parent, string name, out TextMeshProUGUI label) where T : Selectable
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            T control = go.AddComponent<T>();
            // The label child supplies the text shown after "[Name]". It is handed back for
            // dialogs that need it wired as a separate field.
            label = Text(go, "Label");
            return control;
        }

        static Color[] Dots(GameObject bar)
        {
            List<Color> colors = new List<Color>();
            // Dots come back in child order, which follows the order of the values.
            foreach (Transform dot in bar.transform) colors.Add(dot.GetComponent<Image>().color);
            return colors.ToArray();
        }

        static void Wire(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}
