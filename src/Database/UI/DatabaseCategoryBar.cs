/*
 * Keeps at most one category's filter panel visible: Awake maps each category to its panel and
 * shows the fixed-wing one, and DatabaseMode calls ShowFiltersForCategory whenever the user
 * switches category.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Database.UI
{
    public class DatabaseCategoryBar : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] GameObject FixedWingFilters;
        [SerializeField] GameObject AirDefenseFilters;
        [SerializeField] GameObject MunitionFilters;
        [SerializeField] GameObject RotaryWingFilters;
        [SerializeField] GameObject VehiclesFilters;
        [SerializeField] GameObject SeaFilters;

        /// <summary>
        /// Built in Awake, so ShowFiltersForCategory cannot work before this component has awoken.
        /// </summary>
        Dictionary<DatabaseCategory, GameObject> CategoryToFilterObject;

        private void Awake()
        {
            CategoryToFilterObject = new()
            {
                { DatabaseCategory.FixedWing, FixedWingFilters },
                { DatabaseCategory.AirDefense, AirDefenseFilters },
                { DatabaseCategory.Munition, MunitionFilters },
                { DatabaseCategory.RotaryWing, RotaryWingFilters },
                { DatabaseCategory.Vehicle, VehiclesFilters },
                { DatabaseCategory.Sea, SeaFilters }
            };

            ShowFiltersForCategory(DatabaseCategory.FixedWing);
        }

        /// <summary>
        /// Each panel is set active only if its category matches, so the previous panel is hidden
        /// without tracking which one it was; a category missing from the map hides every panel.
        /// </summary>
        public void ShowFiltersForCategory(DatabaseCategory category)
        {
            foreach(KeyValuePair<DatabaseCategory, GameObject> kvp in CategoryToFilterObject)
            {
                if (kvp.Key == category)
                    kvp.Value.SetActive(true); 
                else
                    kvp.Value.SetActive(false);
            }
        }
    }
}
