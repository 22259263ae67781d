/*
 * On Awake, shows Application.version in the header and loads the whole changelog file into the
 * text when that file exists. When it doesn't, the text keeps whatever it already held.
 */
using Falcon.Constants;
using Falcon.Game2;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
    public class DialogChangelog : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI Header;
        [SerializeField] private TextMeshProUGUI ChangelogText;
        [SerializeField] private ScrollRect ScrollView;

        private void Awake()
        {
            Header.text = $"Changelog Version {Application.version}";

            if (File.Exists(Directories.ChangelogFilePath))
            {
                ChangelogText.text = File.ReadAllText(Directories.ChangelogFilePath);
            }

            // A normalized position of 1 scrolls to the top, so the reader starts at the first
            // line.
            ScrollView.verticalNormalizedPosition = 1;
        }
    }
}
