namespace Grasshopper.Types.Linguistic
{
    /// <summary>
    /// https://msdn.microsoft.com/en-us/library/ee825488(v=cs.20).aspx
    /// </summary>
    public enum Language
    {
        /// <summary>
        /// Apart from Invariant, each value is the Windows locale identifier of the culture in its
        /// trailing comment.
        /// </summary>
        Invariant = -1,

        /// <summary>
        /// Members are named for people or places, not only languages, so several share a language
        /// and differ in region: American and British are both English, at 0x0409 and 0x0809.
        /// </summary>
        Afrikaans = 0x0436,  // af-ZA
        Albanian = 0x041C,  // sq-AL
        Algerian = 0x1401,  // ar-DZ
        Alsatian = 0x0484,  // gsw-FR
        American = 0x0409,  // en-US
        Amharic = 0x045E,  // am-ET
        Arabic = 0x0401,  // ar-SA
        Argentinian = 0x2C0A,  // es-AR
        Armenian = 0x042B,  // hy-AM
        Australian = 0x0C09,  // en-AU
        Austrian = 0x0C07,  // de-AT
        Azeri = 0x042C,  // az-Cyrl-AZ
        /// <summary>
        /// The low byte gives the base language and the upper bits the region, so every Arabic
        /// variant ends in 01.
        /// </summary>
        Bahrani = 0x3C01,  // ar-BH
        Bashkir = 0x046D,  // ba-RU
        Basque = 0x042D,  // eu-ES
        Belarusian = 0x0423,  // be-BY
        Belges = 0x080C,  // fr-BE
        Belgian = 0x0813,  // nl-BE
        Belize = 0x2809,  // en-BZ
        Bengali = 0x0845,  // bn-BD
        Bolivian = 0x400A,  // es-BO
        Bosnian = 0x141A,  // bs-Latn-BA
        Brazilian = 0x0416,  // pt-BR
        Breton = 0x047E,  // br-FR
        British = 0x0809,  // en-GB
        BruneiDarussalam = 0x083E,  // ms-BN
        Bulgarian = 0x0402,  // bg-BG
        Canadian = 0x1009,  // en-CA
        Canadiens = 0x0C0C,  // fr-CA
        Caribbean = 0x2409,  // en-029
        Catalan = 0x0403,  // ca-ES
        Chilean = 0x340A,  // es-CL
        Chinese = 0x0804,  // zh-CN
        Colombian = 0x240A,  // es-CO
        Corsican = 0x0483,  // co-FR
        CostaRican = 0x140A,  // es-CR
        Croatian = 0x041A,  // hr-HR
        Czech = 0x0405,  // cs-CZ
        Danish = 0x0406,  // da-DK
        Dari = 0x048C,  // prs-AF
        Divehi = 0x0465,  // dv-MV
        Dominican = 0x1C0A,  // es-DO
        Dutch = 0x0413,  // nl-NL
        Egyptian = 0x0C01,  // ar-EG
        Emirati = 0x3801,  // ar-AE
        Equadorian = 0x300A,  // es-EC
        Estonian = 0x0425,  // et-EE
        Faroese = 0x0438,  // fo-FO
        Filipino = 0x0464,  // fil-PH
        Finnish = 0x040B,  // fi-FI
        Finsk = 0x081D,  // sv-FI
        French = 0x040C,  // fr-FR
        Frisian = 0x0462,  // fy-NL
        Gaelic = 0x083C,  // ga-IE
        Galician = 0x0456,  // gl-ES
        Georgian = 0x0437,  // ka-GE
        German = 0x0407,  // de-DE
        Greek = 0x0408,  // el-GR
        Greenlandic = 0x046F,  // kl-GL
        Guatemalan = 0x100A,  // es-GT
        Gujarati = 0x0447,  // gu-IN
        Hausa = 0x0468,  // ha-Latn-NG
        Hebrew = 0x040D,  // he-IL
        Hindi = 0x0439,  // hi-IN
        Honduran = 0x480A,  // es-HN
        HongKong = 0x0C04,  // zh-HK
        Hungarian = 0x040E,  // hu-HU
        Icelandic = 0x040F,  // is-IS
        Igbo = 0x0470,  // ig-NG
        Inari = 0x243B,  // smn-FI
        Indonesian = 0x0421,  // id-ID
        Inuktitut = 0x085D,  // iu-Latn-CA
        Iraqi = 0x0801,  // ar-IQ
        Irish = 0x1809,  // en-IE
        isiXhosa = 0x0434,  // xh-ZA
        isiZulu = 0x0435,  // zu-ZA
        Italian = 0x0410,  // it-IT
        Jamaican = 0x2009,  // en-JM
        Japanese = 0x0411,  // ja-JP
        Jordanian = 0x2C01,  // ar-JO
        Kʹiche = 0x0486,  // qut-GT
        Kannada = 0x044B,  // kn-IN
        Kazakh = 0x043F,  // kk-KZ
        Khmer = 0x0453,  // km-KH
        Kinyarwanda = 0x0487,  // rw-RW
        Kiswahili = 0x0441,  // sw-KE
        Konkani = 0x0457,  // kok-IN
        Korean = 0x0412,  // ko-KR
        Kuwaiti = 0x3401,  // ar-KW
        Kyrgyz = 0x0440,  // ky-KG
        Lao = 0x0454,  // lo-LA
        Latvian = 0x0426,  // lv-LV
        Lebanese = 0x3001,  // ar-LB
        Libyan = 0x1001,  // ar-LY
        Liechtensteiner = 0x1407,  // de-LI
        Lithuanian = 0x0427,  // lt-LT
        Lule = 0x143B,  // smj-NO
        Luxembourgeois = 0x140C,  // fr-LU
        Luxembourgish = 0x046E,  // lb-LU
        Luxemburger = 0x1007,  // de-LU
        Macao = 0x1404,  // zh-MO
        Macedonian = 0x042F,  // mk-MK
        Malay = 0x043E,  // ms-MY
        Malayalam = 0x044C,  // ml-IN
        Maltese = 0x043A,  // mt-MT
        Maori = 0x0481,  // mi-NZ
        Mapudungun = 0x047A,  // arn-CL
        Marathi = 0x044E,  // mr-IN
        Mexican = 0x080A,  // es-MX
        Mohawk = 0x047C,  // moh-CA
        Monaco = 0x180C,  // fr-MC
        Mongol = 0x0450,  // mn-MN
        Mongɣol = 0x0850,  // mn-Mong-CN
        Montenegrin = 0x181A,  // sr-Latn-ME
        Moroccan = 0x1801,  // ar-MA
        Nepali = 0x0461,  // ne-NP
        NewZealand = 0x1409,  // en-NZ
        Nicaraguan = 0x4C0A,  // es-NI
        Norwegian = 0x0414,  // no-NO
        Nynorsk = 0x0814,  // nn-NO
        Occitan = 0x0482,  // oc-FR
        Omani = 0x2001,  // ar-OM
        Oriya = 0x0448,  // or-IN
        Panamanian = 0x180A,  // es-PA
        Paraguayan = 0x3C0A,  // es-PY
        Pashtoon = 0x0463,  // ps-AF
        Persian = 0x0429,  // fa-IR
        Peruvian = 0x280A,  // es-PE
        Polish = 0x0415,  // pl-PL
        Portuguese = 0x0816,  // pt-PT
        PuertoRican = 0x500A,  // es-PR
        Punjabi = 0x0446,  // pa-IN
        Qatar = 0x4001,  // ar-QA
        Romanian = 0x0418,  // ro-RO
        Romansh = 0x0417,  // rm-CH
        Quechua = 0x046B,  // quz-BO
        Russian = 0x0419,  // ru-RU
        Salvadoran = 0x440A,  // es-SV
        Sami = 0x1C3B,  // se-SE
        Sanskrit = 0x044F,  // sa-IN
        Serbian = 0x081A,  // sr-Latn-CS
        Sesotho = 0x046C,  // nso-ZA
        Setswana = 0x0432,  // tn-ZA
        Singapore = 0x4809,  // en-SG
        Sinhala = 0x045B,  // si-LK
        Skolt = 0x203B,  // sms-FI
        Slovak = 0x041B,  // sk-SK
        Slovenian = 0x0424,  // sl-SI
        SorbianLower = 0x082e, // dsb-DE
        SorbianUpper = 0x042e, // hsb-DE
        Spanish = 0x0C0A,  // es-ES
        Suisses = 0x100C,  // fr-CH
        Svizzera = 0x0810,  // it-CH
        Swedish = 0x041D,  // sv-SE
        Swiss = 0x0807,  // de-CH
        Syriac = 0x045A,  // syr-SY
        Syrian = 0x2801,  // ar-SY
        Taiwanese = 0x0404,  // zh-TW
        Tajik = 0x0428,  // tg-Cyrl-TJ
        Tamazight = 0x085F,  // tzm-Latn-DZ
        Tamil = 0x0449,  // ta-IN
        Tatar = 0x0444,  // tt-RU
        Telugu = 0x044A,  // te-IN
        Thai = 0x041E,  // th-TH
        Tibetan = 0x0451,  // bo-CN
        Tobago = 0x2C09,  // en-TT
        Tunis = 0x1C01,  // ar-TN
        Turkish = 0x041F,  // tr-TR
        Turkmen = 0x0442,  // tk-TM
        Ukrainian = 0x0422,  // uk-UA
        Urdu = 0x0420,  // ur-PK
        Uruguayan = 0x380A,  // es-UY
        Uyghur = 0x0480,  // ug-CN
        Uzbek = 0x0443,  // uz-Latn-UZ
        Venezuelan = 0x200A,  // es-VE
        Vietnamese = 0x042A,  // vi-VN
        Welsh = 0x0452,  // cy-GB
        Wolof = 0x0488,  // wo-SN
        Yakut = 0x0485,  // sah-RU
        Yemeni = 0x2401,  // ar-YE
        Yi = 0x0478,  // ii-CN
        Yoruba = 0x046A,  // yo-NG
        /// <summary>
        /// A neutral culture with no region, hence the small value.
        /// </summary>
        Zhonghua = 0x0004,  // zh-Hans
        Zimbabwean = 0x3009,  // en-ZW
    }
}
