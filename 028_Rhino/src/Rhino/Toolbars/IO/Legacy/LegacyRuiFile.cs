using System;
using System.IO;

namespace Rhino.Toolbars.IO.Legacy
{
    ///<summary>Icon organisation XML file (RUI file)</summary>
    ///<seealso cref="LegacyRuiFile"/>
    internal class LegacyRuiFile : LegacyRhinoXmlFile
    {
        /// <summary>The default language for the Rui file</summary>
        public LegacyLocale DefaultLanguage { get; set; } = LegacyLocale.English_US;
        /// <summary>The DPI (Dots Per Inch)</summary>
        public Int32 DpiScale { get; set; } = 100;
        /// <summary>
        /// Read from the RUI file as stored; nothing in this class acts on it.
        /// </summary>
        public Boolean Localize { get; set; }

        public Guid SidebarOne { get; set; }

        public Guid PlugInId { get; set; }

        /// <summary>
        /// GetFileName of an empty path returns an empty string, not null, so "&lt;Unknown&gt;"
        /// appears only when OriginalPath is null.
        /// </summary>
        public override String ToString() => Path.GetFileName(OriginalPath) ?? "<Unknown>";

        /// <summary>Organises extended menus</summary>
        public LegacyExtendedMenuRegister ExtendedMenuRegister { get; } = new LegacyExtendedMenuRegister();
        /// <summary>Organises menus</summary>
        public LegacyMenuRegister MenuRegister { get; } = new LegacyMenuRegister();
        /// <summary>Organises toolbars</summary>
        public LegacyToolbarRegister ToolbarRegister { get; } = new LegacyToolbarRegister();
        /// <summary>Organises toolbar groups</summary>
        public LegacyToolbarGroupRegister ToolbarGroupsRegister { get; } = new LegacyToolbarGroupRegister();

        /// <summary>Organises icons</summary>
        public LegacyIconRegister IconRegister { get; } = new LegacyIconRegister();

        /// <summary>Organises macros</summary>
        public LegacyMacroRegister MacroRegister { get; } = new LegacyMacroRegister();

        /// <summary>Organises scripts</summary>
        public LegacyScriptRegister ScriptRegister { get; } = new LegacyScriptRegister();
    }
}
