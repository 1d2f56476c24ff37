/*
 * Lists the locales that toolbar text can be tagged with. Names and numeric values match
 * LegacyLocale member for member, so a cast between the two keeps the meaning.
 */
namespace Rhino.Toolbars.IO
{
    internal enum Locale
    {
        None = 0x0000,
        English_US = 0x0409,
        Spanish = 0x040A,
        Chinese_Taiwan = 0x0404,
        Czech = 0x0405,
        German = 0x0407,
        French = 0x040C,
        Italian = 0x0410,
        Japanese = 0x0411,
        Korean = 0x0412,
        Polish = 0x0415,
        Russian = 0x0419,
        Chinese = 0x0804,
        Portugese_Portugal = 0x0816
    }
}
