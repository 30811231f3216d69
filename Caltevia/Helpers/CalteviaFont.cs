/*
 * Holds font family names as strings and a scale of sizes as floats; as const fields, their values
 * are compiled into callers, which keep old values until rebuilt.
 */
namespace Caltevia.Helpers
{
    public class CalteviaFont
    {
        public const string UbuntuBold = "Ubuntu-Bold";

        public const string UbuntuRegular = "Ubuntu-Regular";
        public const string LatoRegular = "Lato-Regular";
        public const string LatoSemibold = "Lato-Semibold";
        public const string SFProTextSemibold = "SFProText-SemiBold";
    }

    //Caltevia App font size list for respective controls
    public class CalteviaFontSize
    {
        public const float DISPLAY = 40f;
        public const float HEADLINE = 32f;
        public const float TITLE = 24f;
        public const float SUBHEADER = 18f;
        public const float BODY = 16f;
        public const float CAPTION = 14f;
        public const float SMALL = 12f;
        public const float ERROR = 13f;
    }

}
