// Stand-in for Lean Localization (Lean), not the library: the current language and its phrases,
// read from the game's translation data, Resources/Localization/<language>.txt, one
// "Name=Text" line a phrase.
namespace Lean
{
    using System.Collections.Generic;
    using UnityEngine;

    public class LeanLocalization : MonoBehaviour
    {
        public static LeanLocalization Instance;

        private readonly Dictionary<string, string> phrases = new Dictionary<string, string>();

        private string currentLanguage;

        public string CurrentLanguage
        {
            get
            {
                return this.currentLanguage;
            }
            set
            {
                this.currentLanguage = value;
                this.phrases.Clear();
                TextAsset data = Resources.Load<TextAsset>("Localization/" + value);
                foreach (string line in data != null ? data.text.Split('\n') : new string[0])
                {
                    int separator = line.IndexOf('=');
                    if (separator > 0)
                    {
                        this.phrases[line.Substring(0, separator)] = line.Substring(separator + 1).TrimEnd('\r');
                    }
                }
            }
        }

        /// <summary>
        /// The current language's text of the phrase, or null where there is none.
        /// </summary>
        public static string GetTranslationText(string phraseName)
        {
            string text;
            return Instance != null && phraseName != null && Instance.phrases.TryGetValue(phraseName, out text) ? text : null;
        }

        private void Awake()
        {
            Instance = this;
            this.CurrentLanguage = "English";
        }
    }
}
