/*
 * Defines the app palette as shared Color instances built with FromRgb, so each is fully opaque.
 * The Color type beside it is a small framework-independent value with four byte channels. The
 * palette fields are static readonly and the channel setters are private, so an entry cannot be
 * reassigned or altered once the type is initialized.
 */
namespace Caltevia.Helpers
{
    public class CalteviaColor
    {
        public static readonly Color DEEPBLUE = Color.FromRgb(31, 41, 98);
        public static readonly Color TEALPRIMARY = Color.FromRgb(0, 92, 120);
        public static readonly Color TEALMID = Color.FromRgb(0, 176, 186);
        public static readonly Color TEALBRIGHT = Color.FromRgb(0, 219, 229);
        public static readonly Color YELLOW = Color.FromRgb(255, 207, 0);
        public static readonly Color CORAL = Color.FromRgb(235, 63, 63);
        public static readonly Color PINKBUTON = Color.FromRgb(255, 30, 140);
        public static readonly Color PINKSECONDARY = Color.FromRgb(255, 81, 166);
        public static readonly Color PURPLE = Color.FromRgb(79, 89, 191);
        public static readonly Color DARKGREYTEXT = Color.FromRgb(51, 51, 51);
        public static readonly Color DARKGREY = Color.FromRgb(75, 79, 84);
        public static readonly Color LIGHTGREY = Color.FromRgb(153, 153, 153);
        public static readonly Color LIGHTGREYSECONDARY = Color.FromRgb(196, 196, 196);
        public static readonly Color WHITE = Color.FromRgb(255, 255, 255);
        public static readonly Color BLACK = Color.FromRgb(0, 0, 0);
        public static readonly Color OFFWHITE = Color.FromRgb(244, 247, 247);
        public static readonly Color RED = Color.FromRgb(234, 64, 64);
        public static readonly Color SELCTEDCELL = Color.FromRgb(229, 238, 241);
        public static readonly Color SENDMESSAGEDATE = Color.FromRgb(143, 148, 176);
        public static readonly Color TYPEMESSAGEMESSAGEBG = Color.FromRgb(234, 237, 237);
        public static readonly Color RECIVEMESSAGEBG = Color.FromRgb(232, 233, 238);
        public static readonly Color RECIVEMESSAGEDATE = Color.FromRgb(131, 137, 168);
        public static readonly Color SENDMESSAGELINE = Color.FromRgb(75, 83, 129);
        public static readonly Color MESSAGEALERTBG = Color.FromRgb(237, 238, 248);
        public static readonly Color LISTITEMSEPERATORLINE = Color.FromRgb(200, 199, 204);
        public static readonly Color PROPERTYCHAINSVGBG = Color.FromRgb(43, 45, 60);
    }
    /// <summary>
    /// Plain RGBA value with byte channels from 0 to 255, not tied to any UI framework's colour
    /// type; channels are set only through the constructor.
    /// </summary>
    public class Color
    {
        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }
        public byte A { get; private set; }
        /// <summary>
        /// Fixes alpha at 255, e.g. FromRgb(31, 41, 98) gives DEEPBLUE as R=31, G=41, B=98, A=255.
        /// </summary>
        public static Color FromRgb(byte r, byte g, byte b)
        {
            return new Color(r, g, b, 255);
        }

        /// <summary>
        /// For translucent colours: an alpha of 0 is fully transparent, and 255 gives the same
        /// result as FromRgb.
        /// </summary>
        public static Color FromRgba(byte r, byte g, byte b, byte a)
        {
            return new Color(r, g, b, a);
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            this.R = r;
            this.G = g;
            this.B = b;
            this.A = a;
        }
    }
}
