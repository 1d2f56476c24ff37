/*
 * Lists language families. The values are implicit and mostly alphabetical, but KraDai sits
 * between Slavic and Turkic. Inserting any member renumbers every member after it.
 */
namespace Grasshopper.Types.Linguistic
{
    public enum LanguageFamily
    {
        AfroAsiatic,
        Albanian,
        Arauconian,
        Armenian,
        Baltic,
        Basque,
        Celtic,
        CentralIndic,
        Dravidian,
        EskimoAleut,
        FennoUgric,
        Germanic,
        Hellenic,
        IndoAryan,
        Iranian,
        Iroquoian,
        Japonic,
        Kartvelian,
        Khmer,
        Koreanic,
        MalayoPolynesian,
        Mayan,
        Mongolic,
        NigerCongo,
        Quechua,
        Romance,
        Semitic,
        SinoTibetan,
        Slavic,
        KraDai,
        Turkic,
        Vietic
    }
}
