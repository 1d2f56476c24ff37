namespace Grasshopper2.Types.Linguistic;

/// <summary>Related languages.</summary>
public enum LanguageFamily
{
    /// <summary>Afro-Asiatic language family.</summary>
    AfroAsiatic = 0,

    /// <summary>Albanian language family.</summary>
    Albanian = 1,

    /// <summary>Araucanian language family.</summary>
    Arauconian = 2,

    /// <summary>Armenic language family.</summary>
    Armenian = 3,

    /// <summary>Baltic language family.</summary>
    Baltic = 4,

    /// <summary>Basque language family.</summary>
    Basque = 5,

    /// <summary>Celtic language family.</summary>
    Celtic = 6,

    /// <summary>Central-Indo-Aryan language family.</summary>
    CentralIndic = 7,

    /// <summary>Dravidian language family.</summary>
    Dravidian = 8,

    /// <summary>Inuit-Aleut language family.</summary>
    EskimoAleut = 9,

    /// <summary>Fenno-Ugric language family.</summary>
    FennoUgric = 10,

    /// <summary>Germanic language family.</summary>
    Germanic = 11,

    /// <summary>Hellenic language family.</summary>
    Hellenic = 12,

    /// <summary>Indo-Aryan language family.</summary>
    IndoAryan = 13,

    /// <summary>Iranian language family.</summary>
    Iranian = 14,

    /// <summary>Iroquois language family.</summary>
    Iroquoian = 15,

    /// <summary>Japanese language family.</summary>
    Japonic = 16,

    /// <summary>Kartvelian language family.</summary>
    Kartvelian = 17,

    /// <summary>Khmer language family.</summary>
    Khmer = 18,

    /// <summary>Korean language family.</summary>
    Koreanic = 19,

    /// <summary>Malayo-Polynesian language family.</summary>
    MalayoPolynesian = 20,

    /// <summary>Mayan language family.</summary>
    Mayan = 21,

    /// <summary>Mongolic language family.</summary>
    Mongolic = 22,

    /// <summary>Niger-Congo language family.</summary>
    NigerCongo = 23,

    /// <summary>Quechuan language family.</summary>
    Quechua = 24,

    /// <summary>Romance language family.</summary>
    Romance = 25,

    /// <summary>Semitic language family.</summary>
    Semitic = 26,

    /// <summary>Sino-Tibetan language family.</summary>
    SinoTibetan = 27,

    /// <summary>Slavic language family.</summary>
    Slavic = 28,

    /// <summary>Kra-Dai language family.</summary>
    KraDai = 29,

    /// <summary>Turkic language family.</summary>
    Turkic = 30,

    /// <summary>A.k.a Viet-Muong language family.</summary>
    Vietic = 31
}
