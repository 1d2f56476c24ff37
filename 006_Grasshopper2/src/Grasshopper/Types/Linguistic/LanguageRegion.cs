/*
 * Encodes regions hierarchically by number: each continent is a multiple of 100 and its subregions
 * follow at 1 to 5 above it. Integer division by 100 therefore gives the continent group, so
 * SouthernAsia 203 / 100 = 2, the same as Asia 200 / 100.
 */
using System.Diagnostics.CodeAnalysis;

namespace Grasshopper.Types.Linguistic
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public enum LanguageRegion
    {
        Africa = 0,
        CentralAfrica = 1,
        EasternAfrica = 2,
        NorthernAfrica = 3,
        SouthernAfrica = 4,
        WesternAfrica = 5,
        Americas = 100,
        Caribbean = 101,
        CentralAmerica = 102,
        NorthAmerica = 103,
        SouthAmerica = 104,
        Asia = 200,
        CentralAsia = 201,
        EasternAsia = 202,
        SouthernAsia = 203,
        SouthEasternAsia = 204,
        WesternAsia = 205,
        Europe = 300,
        EasternEurope = 301,
        NorthernEurope = 302,
        SouthernEurope = 303,
        WesternEurope = 304,
        Oceania = 400,
        Australia = 401,
        Melanesia = 402,
        Micronesia = 403,
        Polynesia = 404
    }
}
