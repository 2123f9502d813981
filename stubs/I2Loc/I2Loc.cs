// Stand-in for I2 Localization: working replacement for the language state (kept in PlayerPrefs), the language
// table and the Localize component; no terms source is shipped, so lookups miss and the game shows the term.
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        const string SAVED_CODE_KEY = "I2 Language Code";
        const string DEFAULT_CODE = "en";

        class Language
        {
            public readonly string m_name;
            public readonly string m_code;
            public readonly bool m_rightToLeft;

            public Language(string name, string code, bool rightToLeft)
            {
                m_name = name;
                m_code = code;
                m_rightToLeft = rightToLeft;
            }
        }

        static readonly Language[] s_languages =
        {
            new Language("English", "en", false),
            new Language("Japanese", "ja", false),
            new Language("Chinese (Simplified)", "zh", false),
            new Language("Chinese (Traditional)", "zh-TW", false),
            new Language("Persian", "fa", true)
        };

        static string s_language;
        static string s_code;

        public static string CurrentLanguage
        {
            get
            {
                InitializeIfNeeded();
                return s_language;
            }
        }

        /// <summary>Setting the code also sets the language name from the table (null for an unknown code).</summary>
        public static string CurrentLanguageCode
        {
            get
            {
                InitializeIfNeeded();
                return s_code;
            }
            set { SetLanguageAndCode(GetLanguageFromCode(value), value); }
        }

        public static bool IsRight2Left
        {
            get { return IsRTL(CurrentLanguageCode); }
        }

        public static bool IsRTL(string Code)
        {
            Language language = Find(Code);
            return language != null && language.m_rightToLeft;
        }

        /// <summary>The language name for a code; a region code ("pt-BR") falls back to its language; null when unknown.</summary>
        public static string GetLanguageFromCode(string Code)
        {
            Language language = Find(Code);
            return language == null ? null : language.m_name;
        }

        static Language Find(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return null;
            }
            foreach (Language language in s_languages)
            {
                if (string.Equals(language.m_code, code, System.StringComparison.OrdinalIgnoreCase))
                {
                    return language;
                }
            }
            int dash = code.IndexOfAny(new[] { '-', '_' });
            return dash > 0 ? Find(code.Substring(0, dash)) : null;
        }

        public static void SetLanguageAndCode(string LanguageName, string LanguageCode)
        {
            if (s_code == LanguageCode && s_language == LanguageName)
            {
                return;
            }
            s_language = LanguageName;
            s_code = LanguageCode;
            PlayerPrefs.SetString(SAVED_CODE_KEY, LanguageCode);
            LocalizeAll(false);
        }

        /// <summary>A new player process: the language is read from the saved prefs again.</summary>
        internal static void ResetState()
        {
            s_code = null;
            s_language = null;
        }

        /// <summary>Picks up the saved language, or English when none was ever set.</summary>
        public static void InitializeIfNeeded()
        {
            if (s_code != null)
            {
                return;
            }
            string code = PlayerPrefs.GetString(SAVED_CODE_KEY, "");
            s_code = code.Length > 0 ? code : DEFAULT_CODE;
            s_language = GetLanguageFromCode(s_code);
        }

        public static bool TryGetTranslation(string Term, out string Translation, bool FixForRTL, int maxLineLengthForRTL, bool ignoreRTLnumbers, bool applyParameters, GameObject localParametersRoot, string overrideLanguage)
        {
            Translation = null;
            return false;
        }

        // No shaping data: the line is returned as it is.
        public static string ApplyRTLfix(string line)
        {
            return line;
        }

        public static void LocalizeAll(bool Force)
        {
            // A disabled Localize keeps the text the game set on it.
            foreach (Localize localize in EngineLoop.FindAll<Localize>())
            {
                if (localize.enabled)
                {
                    localize.OnLocalize(Force);
                }
            }
        }
    }

    public class Localize : MonoBehaviour
    {
        [SerializeField] string m_term;

        string m_shownTerm;
        string m_shownLanguageCode;

        // Catches up with a language change made while this object was inactive.
        void OnEnable()
        {
            OnLocalize(false);
        }

        public void SetTerm(string primary)
        {
            m_term = primary;
            OnLocalize(true);
        }

        /// <summary>Puts the term's translation, or the term itself when there is none, into the Text on this object.</summary>
        public void OnLocalize(bool Force)
        {
            string code = LocalizationManager.CurrentLanguageCode;
            if (string.IsNullOrEmpty(m_term) || (!Force && m_shownTerm == m_term && m_shownLanguageCode == code))
            {
                return;
            }
            Text label = GetComponent<Text>();
            if (label == null)
            {
                return;
            }
            string translation;
            bool found = LocalizationManager.TryGetTranslation(m_term, out translation, LocalizationManager.IsRight2Left, 0, true, false, null, null);
            label.text = found ? translation : m_term;
            m_shownTerm = m_term;
            m_shownLanguageCode = code;
        }
    }
}
