using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Falcon.UI
{
	/// <summary>
	/// Component that assign a description of this setting, on pointer hover on this gameObject.
	/// </summary>
	public class SettingDescriptionTrigger : MonoBehaviour, IPointerEnterHandler
	{
		[SerializeField] private SettingDescription Description = null;
		[SerializeField] private SettingsInfoBox InfoBox = null;

		/// <summary>
		/// If either reference is unassigned, nothing happens and the box keeps whatever it showed
		/// last.
		/// </summary>
		public void OnPointerEnter(PointerEventData eventData)
		{
			if (Description != null && InfoBox != null)
			{
				InfoBox.SetDescription(Description);
			}
		}
	}

	/// <summary>
	/// Helper class for receiving setting description info on pointer hover.
	/// </summary>
	public class SettingsInfoBox : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI title = null;
		[SerializeField] private TextMeshProUGUI description = null;
		[SerializeField] private Image image = null;

		public void SetDescription(SettingDescription info)
		{
			title.text = info.DisplayName;
			description.text = info.Description;

			// The image component is hidden whenever the description has no image.
			image.enabled = info.Image != null;

			if (image.enabled)
				image.sprite = info.Image.sprite;
		}
	}
}
