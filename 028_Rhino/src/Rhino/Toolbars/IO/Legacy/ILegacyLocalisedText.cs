/*
 * Marks a legacy object that carries a localised Name.
 */
namespace Rhino.Toolbars.IO.Legacy
{
    internal interface ILegacyLocalisedText
    {
        LegacyLocaleText Name { get; set; }
    }
}
