/*
 * Holds fixed values for this game. They include the numeric game id, which the game-specific
 * classes cast to GameId and compare against section ids, and registry and plist locations with
 * key names for reading the install locale. They also include the Mods and Tray folder names,
 * numeric section and category ids, and a map from locale keys to localized game folder names.
 */
namespace Dratavo.Games.Sims4 {
    using System.Collections.Generic;
    
    
    internal class TS4Constants {
        
        /// <summary>
        /// All members are static, so an instance carries no state.
        /// </summary>
        public TS4Constants() {
        }

        /// <summary>
        /// Compared with CategorySection.GameId and cast to GameId by the scanner, analyzer and
        /// enabler.
        /// </summary>
        public static readonly int kTS4GameID = 78062;

        /// <summary>
        /// The doubled backslashes are C# escapes; the runtime string has single backslashes.
        /// </summary>
        public static readonly string kTS4RegistryKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Maxis\\The Sims 4";

        public static readonly string kTS4ElectronicArtsFolder = "Electronic Arts";

        public static readonly string kTS4LocaleKeyName = "Locale";

        public static readonly string kTS4MacPlistLocation = "Library/Application Support/Origin/Installer Data/Sims4_Locale.plist";

        public static readonly string kTS4MacPlistElementsKey = "dict";

        public static readonly string kTS4ModsFolderName = "Mods";

        public static readonly string kTS4TrayFolderName = "Tray";

        public static readonly int kTS4ModsId = 176;

        public static readonly int kTS4TrayId = 269;

        public static readonly int kTS4ModsCategoryId = 5089;

        public static readonly int kTS4TrayCategoryId = 5334;

        public static readonly string kTS4NLFolderNameValue = "De Sims 4";

        public static readonly string kTS4DEFolderNameValue = "Die Sims 4";

        public static readonly string kTS4FRFolderNameValue = "Les\u00A0Sims\u00A04";

        public static readonly string kTS4ESFolderNameValue = "Los Sims 4";

        public static readonly string kTS4DefaultFolderNameValue = "The Sims 4";

        public static readonly string kTS4NLLocaleKey = "nl_NL";

        public static readonly string kTS4DELocaleKey = "de_DE";

        public static readonly string kTS4FRLocaleKey = "fr_FR";

        public static readonly string kTS4ESLocaleKey = "es_ES";

        public static readonly string kTS4ENLocaleKey = "en_US";

        /// <summary>
        /// Maps each locale key to a folder name. The fr_FR value contains non-breaking spaces
        /// (U+00A0) rather than ordinary spaces, so it does not equal the same words typed with
        /// normal spaces.
        /// </summary>
        public static readonly Dictionary<string, string> kTS4LocaleMapping = new Dictionary<string, string>() {
                {
                    kTS4NLLocaleKey,
                    kTS4NLFolderNameValue},
                {
                    kTS4DELocaleKey,
                    kTS4DEFolderNameValue},
                {
                    kTS4FRLocaleKey,
                    kTS4FRFolderNameValue},
                {
                    kTS4ESLocaleKey,
                    kTS4ESFolderNameValue},
                {
                    kTS4ENLocaleKey,
                    kTS4DefaultFolderNameValue}};
    }
}
