using System.Globalization;

namespace GroupOffice.Util
{
    class LocaleUtil
    {
        /// <summary>
        /// The server's locale name for the UI culture (lang= of the login requests): ko, en, ja, zh_CN, zh_TW, vi.
        /// </summary>
        public static string GetLocaleStringToLogin()
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            switch (culture.TwoLetterISOLanguageName)
            {
                case "en":
                case "ja":
                case "vi":
                    return culture.TwoLetterISOLanguageName;
                case "zh":
                    // Traditional Chinese cultures (zh-TW, zh-HK, any zh-Hant) map to zh_TW; every
                    // other Chinese culture maps to zh_CN.
                    return (culture.Name.Equals("zh-TW") || culture.Name.Equals("zh-HK") || culture.Name.StartsWith("zh-Hant")) ? "zh_TW" : "zh_CN";
                default:
                    // Korean and every unlisted language fall back to ko.
                    return "ko";
            }
        }
    }
}
