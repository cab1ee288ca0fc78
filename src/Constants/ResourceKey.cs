/*
 * Names the string keys for colors, fonts, font sizes, margins, heights, widths and control styles
 * as public constants, one field per key. Each value is usually the field name with hyphens
 * inserted. Callers receive that value, so its exact spelling and casing, not the C# field name,
 * is what reaches them. Nothing here checks a key, so a misspelt value only shows up where it is
 * used.
 */
namespace fenrator.Constants
{
    /// <summary>
    /// A static class cannot be instantiated. Its const fields are copied into each calling
    /// assembly when that assembly compiles, so changing a value here takes effect only after those
    /// callers are rebuilt.
    /// </summary>
    public static class ResourceKey
    {
        /// <summary>
        /// The value equals the name. This key is separate from the numbered Color keys below.
        /// </summary>
        public const string BackgroundColor = "BackgroundColor";
        /// <summary>
        /// The value puts a hyphen between "Button" and the color, while ButtonOrangeHeight below
        /// uses "ButtonOrange-Height". The two forms do not follow one pattern, so each value must
        /// be kept as written.
        /// </summary>
        public const string ButtonBlue = "Button-Blue";
        public const string ButtonOrange = "Button-Orange";
        public const string ButtonOrangeHeight = "ButtonOrange-Height";
        /// <summary>
        /// The call, map, next, sig and reject-trip size keys use "Call-ButtonHeight"-style values.
        /// The matching style keys further down use a different form, such as
        /// "TripDetails-Call-Button".
        /// </summary>
        public const string CallButtonHeight = "Call-ButtonHeight";
        public const string CallButtonMargin = "Call-ButtonMargin";
        public const string ChecklistSubmit = "Checklist-Submit";
        public const string ChecklistSubmitWidth = "ChecklistSubmit-Width";
        /// <summary>
        /// Twenty-two keys, Color1 through Color22, with no gap in the numbering. Each value
        /// repeats its field name exactly.
        /// </summary>
        public const string Color1 = "Color1";
        public const string Color2 = "Color2";
        public const string Color3 = "Color3";
        public const string Color4 = "Color4";
        public const string Color5 = "Color5";
        public const string Color6 = "Color6";
        public const string Color7 = "Color7";
        public const string Color8 = "Color8";
        public const string Color9 = "Color9";
        public const string Color10 = "Color10";
        public const string Color11 = "Color11";
        public const string Color12 = "Color12";
        public const string Color13 = "Color13";
        public const string Color14 = "Color14";
        public const string Color15 = "Color15";
        public const string Color16 = "Color16";
        public const string Color17 = "Color17";
        public const string Color18 = "Color18";
        public const string Color19 = "Color19";
        public const string Color20 = "Color20";
        public const string Color21 = "Color21";
        public const string Color22 = "Color22";
        /// <summary>
        /// Here the value keeps "Code" ("CompanyCode-Auth"), but the width key drops it
        /// ("CompanyAuth-Width"). A value cannot be derived from its sibling's.
        /// </summary>
        public const string CompanyCodeAuth = "CompanyCode-Auth";
        public const string CompanyAuthWidth = "CompanyAuth-Width";
        public const string CompanyCodeEntry = "CompanyCode-Entry";
        public const string CompanyEntryMargin = "CompanyEntry-Margin";
        public const string CompanyEntryWidth = "CompanyEntry-Width";
        public const string ContentTitles = "ContentTitles";
        public const string DatePickerHeight = "DatePicker-Height";
        public const string DatePickerMargin = "DatePicker-Margin";
        public const string DefaultButton = "DefaultButton";
        public const string DriverAuthWidth = "DriverAuth-Width";
        public const string DriverCancelWidth = "DriverCancel-Width";
        public const string DriverEntryWidth = "DriverEntry-Width";
        public const string DriverListName = "DriverList-Name";
        public const string DriverListSearchBar = "DriverList-SearchBar";
        public const string DriverListTitle = "DriverList-Title";
        public const string DriverLoginAuth = "DriverLogin-Auth";
        public const string DriverLoginCancel = "DriverLogin-Cancel";
        public const string DriverLoginEntry = "DriverLogin-Entry";
        /// <summary>
        /// There are eight size keys: Tiny, Small, Normal, Large, Big, Huge, Grand and Giant. They
        /// are listed alphabetically, so their order here says nothing about size.
        /// </summary>
        public const string FontBig = "Font-Big";
        public const string FontGiant = "Font-Giant";
        public const string FontGrand = "Font-Grand";
        public const string FontHuge = "Font-Huge";
        public const string FontLarge = "Font-Large";
        public const string FontNormal = "Font-Normal";
        public const string FontSmall = "Font-Small";
        public const string FontTiny = "Font-Tiny";
        public const string FontAwesomeRegular = "FontAwesome-Regular";
        public const string LabelMargin = "Label-Margin";
        public const string MapButtonHeight = "Map-ButtonHeight";
        public const string MapButtonMargin = "Map-ButtonMargin";
        /// <summary>
        /// Five weights of one font family. Each value is the family name, a hyphen, then the
        /// weight.
        /// </summary>
        public const string MontserratBold = "Montserrat-Bold";
        public const string MontserratLight = "Montserrat-Light";
        public const string MontserratMedium = "Montserrat-Medium";
        public const string MontserratRegular = "Montserrat-Regular";
        public const string MontserratSemiBold = "Montserrat-SemiBold";
        public const string NavigationPickerMargin = "NavigationPicker-Margin";
        public const string NextButtonHeight = "Next-ButtonHeight";
        public const string NextButtonMargin = "Next-ButtonMargin";
        public const string OdometerEntry = "Odometer-Entry";
        public const string OdometerSubmit = "Odometer-Submit";
        public const string OdometerButtonWidth = "OdometerButton-Width";
        public const string OdometerEntryHeight = "OdometerEntry-Height";
        public const string OdometerSubmitHeight = "OdometerSubmit-Height";
        public const string OdometerViewButton = "OdometerView-Button";
        public const string OdometerViewHeight = "OdometerView-Height";
        public const string PageTitle = "PageTitle";
        public const string RejectTripButtonHeight = "RejectTrip-ButtonHeight";
        /// <summary>
        /// Fourteen keys in seven pairs, each weight with an italic twin. Regular's twin is plain
        /// "RobotoMono-Italic", not "RegularItalic".
        /// </summary>
        public const string RobotoMonoBold = "RobotoMono-Bold";
        public const string RobotoMonoBoldItalic = "RobotoMono-BoldItalic";
        public const string RobotoMonoExtraLight = "RobotoMono-ExtraLight";
        public const string RobotoMonoExtraLightItalic = "RobotoMono-ExtraLightItalic";
        public const string RobotoMonoItalic = "RobotoMono-Italic";
        public const string RobotoMonoLight = "RobotoMono-Light";
        public const string RobotoMonoLightItalic = "RobotoMono-LightItalic";
        public const string RobotoMonoMedium = "RobotoMono-Medium";
        public const string RobotoMonoMediumItalic = "RobotoMono-MediumItalic";
        public const string RobotoMonoRegular = "RobotoMono-Regular";
        public const string RobotoMonoSemiBold = "RobotoMono-SemiBold";
        public const string RobotoMonoSemiBoldItalic = "RobotoMono-SemiBoldItalic";
        public const string RobotoMonoThin = "RobotoMono-Thin";
        public const string RobotoMonoThinItalic = "RobotoMono-ThinItalic";
        public const string SearchBarHeight = "SearchBar-Height";
        /// <summary>
        /// The value uses a lower-case "bar" ("Searchbar-Margin"), while SearchBarHeight's value
        /// uses "SearchBar-Height". Both must stay as written.
        /// </summary>
        public const string SearchbarMargin = "Searchbar-Margin";
        public const string SigButtonHeight = "Sig-ButtonHeight";
        /// <summary>
        /// This key extends the Sig-ButtonHeight value with a second hyphen and the suffix
        /// "Multiload".
        /// </summary>
        public const string SigButtonHeightMultiload = "Sig-ButtonHeight-Multiload";
        public const string SigButtonMargin = "Sig-ButtonMargin";
        /// <summary>
        /// Unlike most keys here, these two values contain no hyphen.
        /// </summary>
        public const string StopLightOff = "StopLightOff";
        public const string StopLightOn = "StopLightOn";
        /// <summary>
        /// Upper-case prefixes with two hyphens: "TD-Grid-Margin" and "TL-Grid-Margin".
        /// </summary>
        public const string TdGridMargin = "TD-Grid-Margin";
        public const string TlGridMargin = "TL-Grid-Margin";
        public const string TripAddressMargin = "TripAddress-Margin";
        public const string TripDetailsAddress = "TripDetails-Address";
        public const string TripDetailsButtonText = "TripDetails-ButtonText";
        /// <summary>
        /// These style values split on every word: "TripDetails-Call-Button", not
        /// "TripDetails-CallButton".
        /// </summary>
        public const string TripDetailsCallButton = "TripDetails-Call-Button";
        public const string TripDetailsLabels = "TripDetails-Labels";
        public const string TripDetailsMapButton = "TripDetails-Map-Button";
        public const string TripDetailsNextButton = "TripDetails-Next-Button";
        public const string TripDetailsRejectTripButton = "TripDetails-RejectTrip-Button";
        public const string TripDetailsSigButton = "TripDetails-Sig-Button";
        public const string TripDetailsText = "TripDetails-Text";
        public const string TripDetailsTitle = "TripDetails-Title";
        public const string TripListAddresses = "TripList-Addresses";
        public const string TripListName = "TripList-Name";
        public const string TripListStatus = "TripList-Status";
        public const string TripListTime = "TripList-Time";
    }
}
