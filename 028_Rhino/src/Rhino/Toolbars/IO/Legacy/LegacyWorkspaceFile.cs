using System.Collections.Generic;

namespace Rhino.Toolbars.IO.Legacy
{
    ///<summary>Workspace organisation XML File (RWS File)</summary>
    ///<seealso cref="LegacyWorkspaceFile"/>
    internal class LegacyWorkspaceFile : LegacyRhinoXmlFile
    {
        /// <summary>Organises extended menus</summary>
        public LegacyExtendedMenuRegister ExtendedMenuRegister { get; } = new LegacyExtendedMenuRegister();
        /// <summary>Organises menus</summary>
        public LegacyMenuRegister MenuRegister { get; } = new LegacyMenuRegister();
        /// <summary>Organises icons</summary>
        public LegacyIconRegister IconRegister { get; } = new LegacyIconRegister();
        /// <summary>Organises macros</summary>
        public LegacyMacroRegister MacroRegister { get; } = new LegacyMacroRegister();
        /// <summary>Organises toolbarDockBars</summary>
        public LegacyDockBarRegister DockBarRegister { get; } = new LegacyDockBarRegister();
        /// <summary>Organises collection of panels</summary>
        public LegacyLastCollectionPanelWasInRegister LastCollectionPanelWasInRegister { get; } = new LegacyLastCollectionPanelWasInRegister();

        /// <summary>Ordinarily has one file (RUI) path in it, but could have many, dependent on the the workspace design</summary>
        public List<LegacyRuiFileReference> Files { get; } = new List<LegacyRuiFileReference>();
        /// <summary>loads the initial layout of the workspace</summary>
        public LegacyDockSitesRegister DockSites { get; } = new LegacyDockSitesRegister();
    }
}
