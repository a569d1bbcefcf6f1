using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Localization
{
    /// <summary>
    /// The string table (English), read from Resources/Strings. An id with no entry is shown as it
    /// is.
    /// </summary>
    public class LocalizationManager : Singleton<LocalizationManager>
    {
        private Dictionary<string, string> _strings;

        public string GetLocalizedString(string stringId)
        {
            if (_strings == null)
            {
                _strings = JsonConvert.DeserializeObject<Dictionary<string, string>>(Resources.Load<TextAsset>("Strings").text);
            }
            string text;
            return _strings.TryGetValue(stringId, out text) ? text : stringId;
        }
    }
}
