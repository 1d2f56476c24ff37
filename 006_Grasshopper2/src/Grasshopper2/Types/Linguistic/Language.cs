namespace Grasshopper2.Types.Linguistic;

/// <summary>List of languages which can be referenced by Grasshopper2.</summary>
public enum Language
{
    /// <summary>A culture invariant language, equal to <see cref="System.Globalization.CultureInfo.InvariantCulture"/>.</summary>
    Invariant = -1,
    /// <summary>Linguistic representation of LCID <c>af-za</c>.</summary>
    Afrikaans = 1078,
    /// <summary>Linguistic representation of LCID <c>sq-al</c>.</summary>
    Albanian = 1052,
    /// <summary>Linguistic representation of LCID <c>ar-dz</c>.</summary>
    Algerian = 5121,
    /// <summary>Linguistic representation of LCID <c>gsw-fr</c>.</summary>
    Alsatian = 1156,
    /// <summary>Linguistic representation of LCID <c>en-us</c>.</summary>
    American = 1033,
    /// <summary>Linguistic representation of LCID <c>am-et</c>.</summary>
    Amharic = 1118,
    /// <summary>Linguistic representation of LCID <c>ar-sa</c>.</summary>
    Arabic = 1025,
    /// <summary>Linguistic representation of LCID <c>es-ar</c>.</summary>
    Argentinian = 11274,
    /// <summary>Linguistic representation of LCID <c>hy-am</c>.</summary>
    Armenian = 1067,
    /// <summary>Linguistic representation of LCID <c>en-au</c>.</summary>
    Australian = 3081,
    /// <summary>Linguistic representation of LCID <c>de-at</c>.</summary>
    Austrian = 3079,
    /// <summary>Linguistic representation of LCID <c>az-latn-az</c>.</summary>
    Azeri = 1068,
    /// <summary>Linguistic representation of LCID <c>ar-bh</c>.</summary>
    Bahrani = 15361,
    /// <summary>Linguistic representation of LCID <c>ba-ru</c>.</summary>
    Bashkir = 1133,
    /// <summary>Linguistic representation of LCID <c>eu-es</c>.</summary>
    Basque = 1069,
    /// <summary>Linguistic representation of LCID <c>be-by</c>.</summary>
    Belarusian = 1059,
    /// <summary>Linguistic representation of LCID <c>fr-be</c>.</summary>
    Belges = 2060,
    /// <summary>Linguistic representation of LCID <c>nl-be</c>.</summary>
    Belgian = 2067,
    /// <summary>Linguistic representation of LCID <c>en-bz</c>.</summary>
    Belize = 10249,
    /// <summary>Linguistic representation of LCID <c>bn-bd</c>.</summary>
    Bengali = 2117,
    /// <summary>Linguistic representation of LCID <c>es-bo</c>.</summary>
    Bolivian = 16394,
    /// <summary>Linguistic representation of LCID <c>bs-latn-ba</c>.</summary>
    Bosnian = 5146,
    /// <summary>Linguistic representation of LCID <c>pt-br</c>.</summary>
    Brazilian = 1046,
    /// <summary>Linguistic representation of LCID <c>br-fr</c>.</summary>
    Breton = 1150,
    /// <summary>Linguistic representation of LCID <c>en-gb</c>.</summary>
    British = 2057,
    /// <summary>Linguistic representation of LCID <c>ms-bn</c>.</summary>
    BruneiDarussalam = 2110,
    /// <summary>Linguistic representation of LCID <c>bg-bg</c>.</summary>
    Bulgarian = 1026,
    /// <summary>Linguistic representation of LCID <c>en-ca</c>.</summary>
    Canadian = 4105,
    /// <summary>Linguistic representation of LCID <c>fr-ca</c>.</summary>
    Canadiens = 3084,
    /// <summary>Linguistic representation of LCID <c>en-029</c>.</summary>
    Caribbean = 9225,
    /// <summary>Linguistic representation of LCID <c>ca-es</c>.</summary>
    Catalan = 1027,
    /// <summary>Linguistic representation of LCID <c>es-cl</c>.</summary>
    Chilean = 13322,
    /// <summary>Linguistic representation of LCID <c>zh-cn</c>.</summary>
    Chinese = 2052,
    /// <summary>Linguistic representation of LCID <c>es-co</c>.</summary>
    Colombian = 9226,
    /// <summary>Linguistic representation of LCID <c>co-fr</c>.</summary>
    Corsican = 1155,
    /// <summary>Linguistic representation of LCID <c>es-cr</c>.</summary>
    CostaRican = 5130,
    /// <summary>Linguistic representation of LCID <c>hr-hr</c>.</summary>
    Croatian = 1050,
    /// <summary>Linguistic representation of LCID <c>cs-cz</c>.</summary>
    Czech = 1029,
    /// <summary>Linguistic representation of LCID <c>da-dk</c>.</summary>
    Danish = 1030,
    /// <summary>Linguistic representation of LCID <c>prs-af</c>.</summary>
    Dari = 1164,
    /// <summary>Linguistic representation of LCID <c>dv-mv</c>.</summary>
    Divehi = 1125,
    /// <summary>Linguistic representation of LCID <c>es-do</c>.</summary>
    Dominican = 7178,
    /// <summary>Linguistic representation of LCID <c>nl-nl</c>.</summary>
    Dutch = 1043,
    /// <summary>Linguistic representation of LCID <c>ar-eg</c>.</summary>
    Egyptian = 3073,
    /// <summary>Linguistic representation of LCID <c>ar-ae</c>.</summary>
    Emirati = 14337,
    /// <summary>Linguistic representation of LCID <c>es-ec</c>.</summary>
    Equadorian = 12298,
    /// <summary>Linguistic representation of LCID <c>et-ee</c>.</summary>
    Estonian = 1061,
    /// <summary>Linguistic representation of LCID <c>fo-fo</c>.</summary>
    Faroese = 1080,
    /// <summary>Linguistic representation of LCID <c>fil-ph</c>.</summary>
    Filipino = 1124,
    /// <summary>Linguistic representation of LCID <c>fi-fi</c>.</summary>
    Finnish = 1035,
    /// <summary>Linguistic representation of LCID <c>sv-fi</c>.</summary>
    Finsk = 2077,
    /// <summary>Linguistic representation of LCID <c>fr-fr</c>.</summary>
    French = 1036,
    /// <summary>Linguistic representation of LCID <c>fy-nl</c>.</summary>
    Frisian = 1122,
    /// <summary>Linguistic representation of LCID <c>ga-ie</c>.</summary>
    Gaelic = 2108,
    /// <summary>Linguistic representation of LCID <c>gl-es</c>.</summary>
    Galician = 1110,
    /// <summary>Linguistic representation of LCID <c>ka-ge</c>.</summary>
    Georgian = 1079,
    /// <summary>Linguistic representation of LCID <c>de-de</c>.</summary>
    German = 1031,
    /// <summary>Linguistic representation of LCID <c>el-gr</c>.</summary>
    Greek = 1032,
    /// <summary>Linguistic representation of LCID <c>kl-gl</c>.</summary>
    Greenlandic = 1135,
    /// <summary>Linguistic representation of LCID <c>es-gt</c>.</summary>
    Guatemalan = 4106,
    /// <summary>Linguistic representation of LCID <c>gu-in</c>.</summary>
    Gujarati = 1095,
    /// <summary>Linguistic representation of LCID <c>ha-latn-ng</c>.</summary>
    Hausa = 1128,
    /// <summary>Linguistic representation of LCID <c>he-il</c>.</summary>
    Hebrew = 1037,
    /// <summary>Linguistic representation of LCID <c>hi-in</c>.</summary>
    Hindi = 1081,
    /// <summary>Linguistic representation of LCID <c>es-hn</c>.</summary>
    Honduran = 18442,
    /// <summary>Linguistic representation of LCID <c>zh-hk</c>.</summary>
    HongKong = 3076,
    /// <summary>Linguistic representation of LCID <c>hu-hu</c>.</summary>
    Hungarian = 1038,
    /// <summary>Linguistic representation of LCID <c>is-is</c>.</summary>
    Icelandic = 1039,
    /// <summary>Linguistic representation of LCID <c>ig-ng</c>.</summary>
    Igbo = 1136,
    /// <summary>Linguistic representation of LCID <c>smn-fi</c>.</summary>
    Inari = 9275,
    /// <summary>Linguistic representation of LCID <c>id-id</c>.</summary>
    Indonesian = 1057,
    /// <summary>Linguistic representation of LCID <c>iu-latn-ca</c>.</summary>
    Inuktitut = 2141,
    /// <summary>Linguistic representation of LCID <c>ar-iq</c>.</summary>
    Iraqi = 2049,
    /// <summary>Linguistic representation of LCID <c>en-ie</c>.</summary>
    Irish = 6153,
    /// <summary>Linguistic representation of LCID <c>xh-za</c>.</summary>
    isiXhosa = 1076,
    /// <summary>Linguistic representation of LCID <c>zu-za</c>.</summary>
    isiZulu = 1077,
    /// <summary>Linguistic representation of LCID <c>it-it</c>.</summary>
    Italian = 1040,
    /// <summary>Linguistic representation of LCID <c>en-jm</c>.</summary>
    Jamaican = 8201,
    /// <summary>Linguistic representation of LCID <c>ja-jp</c>.</summary>
    Japanese = 1041,
    /// <summary>Linguistic representation of LCID <c>ar-jo</c>.</summary>
    Jordanian = 11265,
    /// <summary>Linguistic representation of LCID <c>qut-gt</c>.</summary>
    Kʹiche = 1158,
    /// <summary>Linguistic representation of LCID <c>kn-in</c>.</summary>
    Kannada = 1099,
    /// <summary>Linguistic representation of LCID <c>kk-kz</c>.</summary>
    Kazakh = 1087,
    /// <summary>Linguistic representation of LCID <c>km-kh</c>.</summary>
    Khmer = 1107,
    /// <summary>Linguistic representation of LCID <c>rw-rw</c>.</summary>
    Kinyarwanda = 1159,
    /// <summary>Linguistic representation of LCID <c>sw-ke</c>.</summary>
    Kiswahili = 1089,
    /// <summary>Linguistic representation of LCID <c>kok-in</c>.</summary>
    Konkani = 1111,
    /// <summary>Linguistic representation of LCID <c>ko-kr</c>.</summary>
    Korean = 1042,
    /// <summary>Linguistic representation of LCID <c>ar-kw</c>.</summary>
    Kuwaiti = 13313,
    /// <summary>Linguistic representation of LCID <c>ky-kg</c>.</summary>
    Kyrgyz = 1088,
    /// <summary>Linguistic representation of LCID <c>lo-la</c>.</summary>
    Lao = 1108,
    /// <summary>Linguistic representation of LCID <c>lv-lv</c>.</summary>
    Latvian = 1062,
    /// <summary>Linguistic representation of LCID <c>ar-lb</c>.</summary>
    Lebanese = 12289,
    /// <summary>Linguistic representation of LCID <c>ar-ly</c>.</summary>
    Libyan = 4097,
    /// <summary>Linguistic representation of LCID <c>de-li</c>.</summary>
    Liechtensteiner = 5127,
    /// <summary>Linguistic representation of LCID <c>lt-lt</c>.</summary>
    Lithuanian = 1063,
    /// <summary>Linguistic representation of LCID <c>smj-se</c>.</summary>
    Lule = 5179,
    /// <summary>Linguistic representation of LCID <c>fr-lu</c>.</summary>
    Luxembourgeois = 5132,
    /// <summary>Linguistic representation of LCID <c>lb-lu</c>.</summary>
    Luxembourgish = 1134,
    /// <summary>Linguistic representation of LCID <c>de-lu</c>.</summary>
    Luxemburger = 4103,
    /// <summary>Linguistic representation of LCID <c>zh-mo</c>.</summary>
    Macao = 5124,
    /// <summary>Linguistic representation of LCID <c>mk-mk</c>.</summary>
    Macedonian = 1071,
    /// <summary>Linguistic representation of LCID <c>ms-my</c>.</summary>
    Malay = 1086,
    /// <summary>Linguistic representation of LCID <c>ml-in</c>.</summary>
    Malayalam = 1100,
    /// <summary>Linguistic representation of LCID <c>mt-mt</c>.</summary>
    Maltese = 1082,
    /// <summary>Linguistic representation of LCID <c>mi-nz</c>.</summary>
    Maori = 1153,
    /// <summary>Linguistic representation of LCID <c>arn-cl</c>.</summary>
    Mapudungun = 1146,
    /// <summary>Linguistic representation of LCID <c>mr-in</c>.</summary>
    Marathi = 1102,
    /// <summary>Linguistic representation of LCID <c>es-mx</c>.</summary>
    Mexican = 2058,
    /// <summary>Linguistic representation of LCID <c>moh-ca</c>.</summary>
    Mohawk = 1148,
    /// <summary>Linguistic representation of LCID <c>fr-mc</c>.</summary>
    Monaco = 6156,
    /// <summary>Linguistic representation of LCID <c>mn-mn</c>.</summary>
    Mongol = 1104,
    /// <summary>Linguistic representation of LCID <c>mn-mong-cn</c>.</summary>
    Mongɣol = 2128,
    /// <summary>Linguistic representation of LCID <c>sr-latn-me</c>.</summary>
    Montenegrin = 11290,
    /// <summary>Linguistic representation of LCID <c>ar-ma</c>.</summary>
    Moroccan = 6145,
    /// <summary>Linguistic representation of LCID <c>ne-np</c>.</summary>
    Nepali = 1121,
    /// <summary>Linguistic representation of LCID <c>en-nz</c>.</summary>
    NewZealand = 5129,
    /// <summary>Linguistic representation of LCID <c>es-ni</c>.</summary>
    Nicaraguan = 19466,
    /// <summary>Linguistic representation of LCID <c>nb-no</c>.</summary>
    Norwegian = 1044,
    /// <summary>Linguistic representation of LCID <c>nn-no</c>.</summary>
    Nynorsk = 2068,
    /// <summary>Linguistic representation of LCID <c>oc-fr</c>.</summary>
    Occitan = 1154,
    /// <summary>Linguistic representation of LCID <c>ar-om</c>.</summary>
    Omani = 8193,
    /// <summary>Linguistic representation of LCID <c>or-in</c>.</summary>
    Oriya = 1096,
    /// <summary>Linguistic representation of LCID <c>es-pa</c>.</summary>
    Panamanian = 6154,
    /// <summary>Linguistic representation of LCID <c>es-py</c>.</summary>
    Paraguayan = 15370,
    /// <summary>Linguistic representation of LCID <c>ps-af</c>.</summary>
    Pashtoon = 1123,
    /// <summary>Linguistic representation of LCID <c>fa-ir</c>.</summary>
    Persian = 1065,
    /// <summary>Linguistic representation of LCID <c>es-pe</c>.</summary>
    Peruvian = 10250,
    /// <summary>Linguistic representation of LCID <c>pl-pl</c>.</summary>
    Polish = 1045,
    /// <summary>Linguistic representation of LCID <c>pt-pt</c>.</summary>
    Portuguese = 2070,
    /// <summary>Linguistic representation of LCID <c>es-pr</c>.</summary>
    PuertoRican = 20490,
    /// <summary>Linguistic representation of LCID <c>pa-in</c>.</summary>
    Punjabi = 1094,
    /// <summary>Linguistic representation of LCID <c>ar-qa</c>.</summary>
    Qatar = 16385,
    /// <summary>Linguistic representation of LCID <c>ro-ro</c>.</summary>
    Romanian = 1048,
    /// <summary>Linguistic representation of LCID <c>rm-ch</c>.</summary>
    Romansh = 1047,
    /// <summary>Linguistic representation of LCID <c>quz-bo</c>.</summary>
    Quechua = 1131,
    /// <summary>Linguistic representation of LCID <c>ru-ru</c>.</summary>
    Russian = 1049,
    /// <summary>Linguistic representation of LCID <c>es-sv</c>.</summary>
    Salvadoran = 17418,
    /// <summary>Linguistic representation of LCID <c>sma-se</c>.</summary>
    Sami = 7227,
    /// <summary>Linguistic representation of LCID <c>sa-in</c>.</summary>
    Sanskrit = 1103,
    /// <summary>Linguistic representation of LCID <c>sr-latn-cs</c>.</summary>
    Serbian = 2074,
    /// <summary>Linguistic representation of LCID <c>nso-za</c>.</summary>
    Sesotho = 1132,
    /// <summary>Linguistic representation of LCID <c>tn-za</c>.</summary>
    Setswana = 1074,
    /// <summary>Linguistic representation of LCID <c>en-sg</c>.</summary>
    Singapore = 18441,
    /// <summary>Linguistic representation of LCID <c>si-lk</c>.</summary>
    Sinhala = 1115,
    /// <summary>Linguistic representation of LCID <c>sms-fi</c>.</summary>
    Skolt = 8251,
    /// <summary>Linguistic representation of LCID <c>sk-sk</c>.</summary>
    Slovak = 1051,
    /// <summary>Linguistic representation of LCID <c>sl-si</c>.</summary>
    Slovenian = 1060,
    /// <summary>Linguistic representation of LCID <c>dsb-de</c>.</summary>
    SorbianLower = 2094,
    /// <summary>Linguistic representation of LCID <c>hsb-de</c>.</summary>
    SorbianUpper = 1070,
    /// <summary>Linguistic representation of LCID <c>es-es</c>.</summary>
    Spanish = 3082,
    /// <summary>Linguistic representation of LCID <c>fr-ch</c>.</summary>
    Suisses = 4108,
    /// <summary>Linguistic representation of LCID <c>it-ch</c>.</summary>
    Svizzera = 2064,
    /// <summary>Linguistic representation of LCID <c>sv-se</c>.</summary>
    Swedish = 1053,
    /// <summary>Linguistic representation of LCID <c>de-ch</c>.</summary>
    Swiss = 2055,
    /// <summary>Linguistic representation of LCID <c>syr-sy</c>.</summary>
    Syriac = 1114,
    /// <summary>Linguistic representation of LCID <c>ar-sy</c>.</summary>
    Syrian = 10241,
    /// <summary>Linguistic representation of LCID <c>zh-tw</c>.</summary>
    Taiwanese = 1028,
    /// <summary>Linguistic representation of LCID <c>tg-cyrl-tj</c>.</summary>
    Tajik = 1064,
    /// <summary>Linguistic representation of LCID <c>tzm-latn-dz</c>.</summary>
    Tamazight = 2143,
    /// <summary>Linguistic representation of LCID <c>ta-in</c>.</summary>
    Tamil = 1097,
    /// <summary>Linguistic representation of LCID <c>tt-ru</c>.</summary>
    Tatar = 1092,
    /// <summary>Linguistic representation of LCID <c>te-in</c>.</summary>
    Telugu = 1098,
    /// <summary>Linguistic representation of LCID <c>th-th</c>.</summary>
    Thai = 1054,
    /// <summary>Linguistic representation of LCID <c>bo-cn</c>.</summary>
    Tibetan = 1105,
    /// <summary>Linguistic representation of LCID <c>en-tt</c>.</summary>
    Tobago = 11273,
    /// <summary>Linguistic representation of LCID <c>ar-tn</c>.</summary>
    Tunis = 7169,
    /// <summary>Linguistic representation of LCID <c>tr-tr</c>.</summary>
    Turkish = 1055,
    /// <summary>Linguistic representation of LCID <c>tk-tm</c>.</summary>
    Turkmen = 1090,
    /// <summary>Linguistic representation of LCID <c>uk-ua</c>.</summary>
    Ukrainian = 1058,
    /// <summary>Linguistic representation of LCID <c>ur-pk</c>.</summary>
    Urdu = 1056,
    /// <summary>Linguistic representation of LCID <c>es-uy</c>.</summary>
    Uruguayan = 14346,
    /// <summary>Linguistic representation of LCID <c>ug-cn</c>.</summary>
    Uyghur = 1152,
    /// <summary>Linguistic representation of LCID <c>uz-latn-uz</c>.</summary>
    Uzbek = 1091,
    /// <summary>Linguistic representation of LCID <c>es-ve</c>.</summary>
    Venezuelan = 8202,
    /// <summary>Linguistic representation of LCID <c>vi-vn</c>.</summary>
    Vietnamese = 1066,
    /// <summary>Linguistic representation of LCID <c>cy-gb</c>.</summary>
    Welsh = 1106,
    /// <summary>Linguistic representation of LCID <c>wo-sn</c>.</summary>
    Wolof = 1160,
    /// <summary>Linguistic representation of LCID <c>sah-ru</c>.</summary>
    Yakut = 1157,
    /// <summary>Linguistic representation of LCID <c>ar-ye</c>.</summary>
    Yemeni = 9217,
    /// <summary>Linguistic representation of LCID <c>ii-cn</c>.</summary>
    Yi = 1144,
    /// <summary>Linguistic representation of LCID <c>yo-ng</c>.</summary>
    Yoruba = 1130,
    /// <summary>Linguistic representation of LCID <c>zh-hans</c>.</summary>
    Zhonghua = 4,
    /// <summary>Linguistic representation of LCID <c>en-zw</c>.</summary>
    Zimbabwean = 12297,
}
