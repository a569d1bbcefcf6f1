using UnityEngine;
using UnityEngine.UI;

namespace Localization
{
    /// <summary>
    /// Shows the localized string of a string id on the Text beside it.
    /// </summary>
    public class LocalizedText : MonoBehaviour
    {
        [SerializeField]
        private string _stringId;

        private bool _isLocalized;

        public Text TextComponent
        {
            get { return GetComponent<Text>(); }
        }

        /// <summary>
        /// Takes a string id, not display text.
        /// </summary>
        public string text
        {
            get { return _stringId; }
            set
            {
                _stringId = value;
                _isLocalized = true;
                TextComponent.text = LocalizationManager.Instance.GetLocalizedString(value);
            }
        }

        /// <summary>
        /// Localizes the string id set in the scene, unless the text was set before.
        /// </summary>
        void Start()
        {
            if (!_isLocalized && !string.IsNullOrEmpty(_stringId))
            {
                text = _stringId;
            }
        }

        /// <summary>
        /// Localizes the string id and puts the replacement in place of {x}.
        /// </summary>
        public void ReplaceAndLocalize(string stringId, string replacement)
        {
            _stringId = stringId;
            _isLocalized = true;
            TextComponent.text = LocalizationManager.Instance.GetLocalizedString(stringId).Replace("{x}", replacement);
        }
    }
}
