/*
 * Defines a menu-creatable asset that holds a setting's display name, its multi-line description
 * and an optional image, all exposed through read-only getters.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
	[CreateAssetMenu(fileName = "New Description", menuName = "Falcon/Settings Description")]
	public class SettingDescription : ScriptableObject
	{
		[SerializeField] private string displayName = "";
		[SerializeField, TextArea(6, 18)] private string description = "";
		[SerializeField] private Image image = null;

		#region Getters
		public string DisplayName => displayName;
		public string Description => description;
		public Image Image => image;
		#endregion
	}
}
