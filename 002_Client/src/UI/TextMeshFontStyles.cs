/*
 * One bit per style, from Bold at 1 to Highlight at 512, so styles combine by OR; for example,
 * Bold | Underline gives 5.
 */
namespace Client.UI {
    public enum TextMeshFontStyles {
        Normal      = 0b00000000,
        Bold        = 0b00000001,
        Italic      = 0b00000010,
        Underline   = 0b00000100,
        LowerCase   = 0b00001000,
        UpperCase   = 0b00010000,
        SmallCaps   = 0b00100000,
        Strikethrough = 0b01000000,
        Superscript = 0b10000000,
        Subscript   = 0b100000000,
        Highlight   = 0b1000000000
    }
}
