/*
 * Describes this library to Grasshopper: its name, description, icon, license, version, fixed Id
 * and author. Its static constructor also replaces Grasshopper's script editor factory, so new
 * script editors are created as GH_EdScriptEditor.
 */
using Eto.Forms;
using System;
using System.Drawing;
using System.ComponentModel;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Script;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace ScriptComponents
{
    public class ScriptComponentInfo : GH_AssemblyInfo
  {

        /// <summary>
        /// A static constructor runs once, before the type is first used, so the factory hook is in
        /// place as soon as Grasshopper first touches this class.
        /// </summary>
        static ScriptComponentInfo()
    {
            GH_ScriptEditor.CreateScriptEditor = CreateScriptEditor;
    }

        private static IGH_ScriptEditor CreateScriptEditor()
    {
      return new GH_EdScriptEditor();

    }

        public override string Name
    {
      get { return "Script Components"; }
    }
    public override string Description
    {
      get { return "Provides components for VB.NET and C# scripting"; }
    }
    public override Bitmap Icon
    {
      get { return Resources.ScriptComponentLibrary; }
    }

    public override GH_LibraryLicense License
    {
      get { return GH_LibraryLicense.reserved; }
    }

    public override string Version
    {
      get { return "1.0.0.0"; }
    }

    public override Guid Id
    {
      // A constant Guid gives the library the same identity on every load.
      get { return new Guid("{DF133822-D950-4636-BF23-902812C6AED2}"); }
    }

    public override string AuthorName
    {
      get { return "Robert TelteRa & Associates"; }
    }

    public override string AuthorContact
    {
      get { return "http://www.scriptcomponents.example"; }
    }
  }
}
