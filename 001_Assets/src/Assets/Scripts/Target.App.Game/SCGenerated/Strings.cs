/*
 * Gives typed access to localized text: every member turns a numeric key into its decimal string
 * and passes it to the shared localization service instance, returning whatever that service
 * yields. Nothing is cached, so each read of a property or call repeats the lookup and reflects
 * the state of that service at that moment. The two GetString overloads cover keys chosen at
 * runtime, while each ID_ property fixes one key at compile time. Both paths end at the same
 * GetStringByKey call, so GetString(7) and ID_7 fetch the same entry.
 */
namespace Target.App.Game.SCGenerated
{
    /// <summary>
    /// A static holder with no fields of its own; all state lives in the localization service it
    /// reaches through Instance, so results depend entirely on that service.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Converts the number to its decimal string before the lookup, so GetString(12) asks for
        /// key "12", the same key ID_12 uses.
        /// </summary>
        public static string GetString(int id)
        {
            return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey(id.ToString());
        }
        /// <summary>
        /// Passes the key through unchanged, so the text must match exactly: "12" is the same
        /// string GetString(12) and ID_12 send, while "012" or " 12" reaches the service as a
        /// different string.
        /// </summary>
        public static string GetString(string id)
        {
            return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey(id);
        }
        /// <summary>
        /// Each ID_n property from here on asks for the key equal to its own number n, from "1"
        /// through "52" with no gaps; the getter runs the lookup on every access, so reading one
        /// per frame repeats the lookup each time.
        /// </summary>
        public static string ID_1 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("1"); } }
        public static string ID_2 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("2"); } }
        public static string ID_3 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("3"); } }
        public static string ID_4 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("4"); } }
        public static string ID_5 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("5"); } }
        public static string ID_6 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("6"); } }
        public static string ID_7 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("7"); } }
        public static string ID_8 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("8"); } }
        public static string ID_9 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("9"); } }
        /// <summary>
        /// From ID_10 on the key has two digits, still the plain decimal number with no padding, so
        /// ID_10 asks for "10", not "010".
        /// </summary>
        public static string ID_10 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("10"); } }
        public static string ID_11 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("11"); } }
        public static string ID_12 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("12"); } }
        public static string ID_13 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("13"); } }
        public static string ID_14 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("14"); } }
        public static string ID_15 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("15"); } }
        public static string ID_16 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("16"); } }
        public static string ID_17 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("17"); } }
        public static string ID_18 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("18"); } }
        public static string ID_19 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("19"); } }
        public static string ID_20 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("20"); } }
        public static string ID_21 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("21"); } }
        public static string ID_22 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("22"); } }
        public static string ID_23 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("23"); } }
        public static string ID_24 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("24"); } }
        public static string ID_25 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("25"); } }
        public static string ID_26 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("26"); } }
        public static string ID_27 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("27"); } }
        public static string ID_28 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("28"); } }
        public static string ID_29 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("29"); } }
        public static string ID_30 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("30"); } }
        public static string ID_31 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("31"); } }
        public static string ID_32 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("32"); } }
        public static string ID_33 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("33"); } }
        public static string ID_34 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("34"); } }
        public static string ID_35 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("35"); } }
        public static string ID_36 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("36"); } }
        public static string ID_37 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("37"); } }
        public static string ID_38 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("38"); } }
        public static string ID_39 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("39"); } }
        public static string ID_40 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("40"); } }
        public static string ID_41 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("41"); } }
        public static string ID_42 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("42"); } }
        public static string ID_43 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("43"); } }
        public static string ID_44 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("44"); } }
        public static string ID_45 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("45"); } }
        public static string ID_46 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("46"); } }
        public static string ID_47 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("47"); } }
        public static string ID_48 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("48"); } }
        public static string ID_49 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("49"); } }
        public static string ID_50 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("50"); } }
        public static string ID_51 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("51"); } }
        /// <summary>
        /// Last entry: ID_52 maps to key "52"; any higher key is reachable only through GetString.
        /// </summary>
        public static string ID_52 { get { return DALRITRO.Localization.LocalizationService.Instance.GetStringByKey("52"); } }
    }
}
