using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
	/// <summary>
	/// Displays the game version on the main menu text.
	/// </summary>
	public class VersionNumberDisplay : MonoBehaviour
	{
		public Text versionText;

		private void Start()
		{
			// A version ending in "T" marks a testers build.
			versionText.text = Application.version.EndsWith("T") ? $"Early Access TESTERS BUILD {Application.version}" : $"Early Access {Application.version}";
		}
	}
}
