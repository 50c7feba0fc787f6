// Stand-in for I2 Localization's Localize component (I2.Loc): it keeps the term its object shows and gives its translation.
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
        }
    }
}
