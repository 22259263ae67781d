using System.Collections.Generic;
using System.Reflection;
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
            Assert.True(box != null);

            box.ShowAffirmBox(false);
            Assert.False(UserInterface.Click(box.transform.Find("Affirm").gameObject));
            Assert.Equal(1, affirmed);

            Assert.True(UserInterface.Click("Neg"));
            Player.Frame();
            Assert.Equal("Overwrite the save?", messageWhenDenied);
            Assert.True(box == null);
            Assert.Empty(UserInterface.Lines());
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
            Assert.Equal(new[] { Color.grey, Color.grey, Color.white }, Dots(dotBar));
            UserInterface.Click("Right");
            Assert.Equal("Low", selector.Label.text);
            UserInterface.Click("Left");
            Assert.Equal("High", selector.Label.text);
            Assert.Equal(new[] { 1, 2, 0, 2 }, picked);

            selector.SetValueByName("Ultra");
            Assert.Equal(2, selector.SelectedIndex);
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
            Assert.Contains("Value: 3%", UserInterface.Lines());

            slider.value = 250f;
            Player.Frame();
            Assert.Contains("Value: 100%", UserInterface.Lines());
            slider.SetValueWithoutNotify(42.4f);
            Player.Frame();
            Assert.Equal(100f, raised);
            Assert.Contains("Value: 42%", UserInterface.Lines());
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
            UserInterface.Move(MoveDirection.Down);
            Assert.Same(items[1].gameObject, EventSystem.current.currentSelectedGameObject);
            UserInterface.Move(MoveDirection.Left);
            Assert.Same(items[1].gameObject, EventSystem.current.currentSelectedGameObject);
            UserInterface.Move(MoveDirection.Right);
            Assert.Same(items[2].gameObject, EventSystem.current.currentSelectedGameObject);
            UserInterface.Move(MoveDirection.Up);
            Assert.Same(items[2].gameObject, EventSystem.current.currentSelectedGameObject);
        }

        static void StartScene()
        {
            Player.Reset();
            Player.RegisterScene("Menu", () => new GameObject("EventSystem", typeof(EventSystem)));
            Player.LoadFirstScene("Menu");
        }

        // A root that wakes when set active, once its fields are wired, as a scene object does.
        static GameObject Inactive(string name)
        {
            GameObject root = new GameObject(name, typeof(RectTransform), typeof(Canvas));
            root.SetActive(false);
            return root;
        }

        static TextMeshProUGUI Text(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go.AddComponent<TextMeshProUGUI>();
        }

        static T Control<T>(GameObject parent, string name, out TextMeshProUGUI label) where T : Selectable
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            T control = go.AddComponent<T>();
            label = Text(go, "Label");
            return control;
        }

        static Color[] Dots(GameObject bar)
        {
            List<Color> colors = new List<Color>();
            foreach (Transform dot in bar.transform) colors.Add(dot.GetComponent<Image>().color);
            return colors.ToArray();
        }

        static void Wire(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}
