/*
 * Holds a legacy toolbar macro: localised texts, a script string, bitmap and SVG icon references,
 * target platforms and import origins. Every reference and text field starts at its None, Default
 * or Empty value, so reads do not meet null from the initializers.
 */
using System;
using Eto.Drawing;

namespace Rhino.Toolbars.IO.Legacy
{
    internal class LegacyToolbarMacro : ILegacyToolbarElement, ILegacyGuid, ILegacyVisible, ILegacyLocalisedText
    {
        /// <summary>
        /// A non-empty Name wins. Otherwise, a set Id gives "Reference", with " w/ Bitmap Ref"
        /// added when the bitmap has an Id and the script appended. For example, an Id, a bitmap Id
        /// and the script "_Line" give "Reference w/ Bitmap Ref _Line". With neither a name nor an
        /// Id it returns "Empty".
        /// </summary>
        public override string ToString()
        {
            if (!Name.IsEmpty())
                return Name.ToString();
            if (Id != Guid.Empty)
            {
                var text = "Reference";
                if (Bitmap.Id != Guid.Empty)
                    text += " w/ Bitmap Ref";
                if (!string.IsNullOrEmpty(Script))
                    text += $" {Script}";
                return text;
            }
            return "Empty";
        }

        public Guid Id { get; set; } = Guid.Empty;
        public LegacyLocaleText ButtonText { get; set; } = LegacyLocaleText.Default;
        public LegacyLocaleText MenuText { get; set; } = LegacyLocaleText.Default;
        public LegacyLocaleText HelpText { get; set; } = LegacyLocaleText.Default;
        public LegacyLocaleText ToolTip { get; set; } = LegacyLocaleText.Default;
        public string Script { get; set; } = string.Empty;
        public LegacyLocaleText Name { get; set; } = LegacyLocaleText.Default;
        public LegacyRefResource<Bitmap> Bitmap { get; set; } = LegacyRefResource<Bitmap>.None;
        public bool Modified { get; set; }
        public Guid SourceGuid { get; set; } = Guid.Empty;
        public LegacyToolbarSvgIcon Svg { get; set; } = LegacyToolbarSvgIcon.None;
        public LegacyXmlFilePlatform Platforms { get; set; }
        public Guid ImportedFromFileGuid { get; set; }
        /// <summary>
        /// Unlike the other properties, this one can be set only inside the assembly.
        /// </summary>
        public Guid ImportedFromItemGuid { get; internal set; }
    }
}
