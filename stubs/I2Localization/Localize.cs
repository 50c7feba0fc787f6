// Stand-in for I2 Localization's Localize component (I2.Loc): it keeps the term its object shows, and puts the term's translation
// in the object's text component when enabled, when the term is set and when the language changes.
using UnityEngine;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        [SerializeField] private string mTerm = string.Empty;

        public string Term
        {
            get { return mTerm; }
            set { mTerm = value ?? string.Empty; }
        }

        /// <summary>The term in the current language (null when it has no translation).</summary>
        public string Translation => LocalizationManager.GetTranslation(mTerm);

        public void SetTerm(string primary)
        {
            Term = primary;
            OnLocalize();
        }

        /// <summary>Shows the translation in the object's text (a missing translation leaves the text as it is).</summary>
        public void OnLocalize()
        {
            TMPro.TMP_Text label = GetComponent<TMPro.TMP_Text>();
            string translation = Translation;
            if (label != null && translation != null)
            {
                label.text = translation;
            }
        }

        private void OnEnable()
        {
            LocalizationManager.OnLocalizeEvent += OnLocalize;
            OnLocalize();
        }

        private void OnDisable()
        {
            LocalizationManager.OnLocalizeEvent -= OnLocalize;
        }
    }
}
