// The scene "DatabaseMode", loaded over the menu map: the orbit camera, the munition carts and the encyclopedia
// screen (categories, a filter bar per category, the unit list, the statistics and the description).
using Falcon.Audio;
using Falcon.Cameras;
using Falcon.Database;
using Falcon.Database.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.Scenery;

namespace Host
{
    /// <summary>
    /// Builds the encyclopedia scene around one DatabaseMode object and writes each piece it
    /// creates back into the mode's fields: the orbit camera, two carts, then a UI canvas. The
    /// Categories table drives the category bar. Each entry adds a labelled category button, a
    /// filter bar with one button per filter, a bar field named by the entry, and an item in
    /// mode.FilterBars. The listing button prefab is kept in a static field, so repeated builds
    /// reuse it.
    /// </summary>
    internal static class DatabaseScene
    {
        // The filters each category's bar offers; "All" shows the whole category.
        static readonly (string category, string label, string filtersField, string[] filters)[] Categories =
        {
            ("FixedWing", "Fixed Wing", "FixedWingFilters", new[] { "All", "Fighter", "Attacker", "Bomber" }),
            ("AirDefense", "Air Defense", "AirDefenseFilters", new[] { "All", "SAM", "AAA" }),
            ("Munition", "Munitions", "MunitionFilters", new[] { "All", "Bomb", "Missile", "Rocket" }),
            ("RotaryWing", "Rotary Wing", "RotaryWingFilters", new[] { "All", "Attack", "Transport" }),
            ("Vehicle", "Vehicles", "VehiclesFilters", new[] { "All", "Tank", "APC" }),
            ("Sea", "Sea", "SeaFilters", new[] { "All" }),
        };

        /// <summary>
        /// This is created on the first Build only and shared by every later one.
        /// </summary>
        static Button s_ListingButton;

        public static void Build()
        {
            DatabaseMode mode = Add<DatabaseMode>("DatabaseMode", null);

            DatabaseCamera orbit = Add<DatabaseCamera>("DatabaseCamera", mode.transform);
            Camera camera = Add<Camera>("Camera", orbit.transform);
            // A depth of 1 makes this camera render after cameras with a lower depth.
            camera.depth = 1f;
            orbit.Camera = camera.transform;
            orbit.Listener = camera.gameObject.AddComponent<FalconStudioListenerPro>();
            mode.DatabaseCamera = orbit;

            // Cart returns the attach point, and its parent is the cart object, so the mode gets
            // both from one call.
            mode.CartMediumAttach = Cart("CartMedium", mode.transform, 0.9f);
            mode.CartMedium = mode.CartMediumAttach.parent.gameObject;
            mode.CartLargeAttach = Cart("CartLarge", mode.transform, 1.2f);
            mode.CartLarge = mode.CartLargeAttach.parent.gameObject;

            Transform ui = Canvas("DatabaseUI", mode.transform).transform;
            DatabaseCategoryBar bar = Add<DatabaseCategoryBar>("CategoryBar", ui);
            foreach (var (category, label, filtersField, filters) in Categories)
            {
                // The field name is built from the entry, e.g. "FixedWing" gives
                // "FixedWingCategoryButton", labelled "Fixed Wing".
                Set(mode, category + "CategoryButton", LabelledButton(category + "CategoryButton", label, bar.transform));
                DatabaseFilterBar filterBar = Add<DatabaseFilterBar>(filtersField, bar.transform);
                foreach (string filter in filters)
                    filterBar.FilterButtons.Add(new FilterButton(LabelledButton("Filter" + filter, filter, filterBar.transform), filter));
                // The bar's field is named by the entry, e.g. "VehiclesFilters", and holds the
                // filter bar's GameObject.
                Set(bar, filtersField, filterBar.gameObject);
                mode.FilterBars.Add(filterBar);
            }
            mode.CategoryBar = bar;

            DatabaseUnitSelector selector = Add<DatabaseUnitSelector>("UnitSelector", ui);
            Set(selector, "ListingButtonPrefab", s_ListingButton ??= Prefabs.ListButton("UnitListing"));
            // The selector gets one page counter and one previous and one next button, each added
            // to its list.
            ListOf<TextMeshProUGUI>(selector, "PageCounters").Add(Add<TextMeshProUGUI>("PageCounter", selector.transform));
            ListOf<Button>(selector, "PreviousPageButtons").Add(LabelledButton("PreviousPageButton", "<", selector.transform));
            ListOf<Button>(selector, "NextPageButtons").Add(LabelledButton("NextPageButton", ">", selector.transform));
            mode.UnitSelector = Furnish(selector);

            mode.Statistics = Furnish(Add<DatabaseStatistics>("Statistics", ui));
            mode.ReturnToMenuButton = LabelledButton("ReturnToMenuButton", "Return", ui);
            Furnish(mode, ui);
        }

        static Button LabelledButton(string name, string label, Transform parent)
        {
            Button button = Add<Button>(name, parent);
            Label(button.transform, label);
            return button;
        }

        // A display cart on the munition stand, and the point its munition hangs from.
        static Transform Cart(string name, Transform parent, float height)
        {
            // Two objects are made, the cart under the parent and its attach point under the cart;
            // callers reach the cart through attach.parent.
            Transform attach = Object(name + "Attach", Object(name, parent).transform).transform;
            attach.localPosition = new Vector3(0f, height, 0f);
            return attach;
        }
    }
}
