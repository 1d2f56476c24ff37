using System.Collections.Generic;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using RhinoCodePlatform.GH.Constraints;
using RhinoCodePlatform.GH.Display;

namespace RhinoCodePlatform.GH
{
    /// <summary>
    /// A common script interface for C# and VisualBasic scripting components.
    /// </summary>
    public interface IScript : ICode
    {
        /// <summary>
        /// Gets or sets the language specification.
        /// </summary>
        LanguageSpec LanguageSpec { get; set; }

        /// <summary>
        /// Gets or sets the title of the script.
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Gets or sets the code text.
        /// </summary>
        string Text { get; set; }

        /// <summary>
        /// Gets the input parameters.
        /// </summary>
        IEnumerable<ScriptParam> Inputs { get; }

        /// <summary>
        /// Gets the output parameters.
        /// </summary>
        IEnumerable<ScriptParam> Outputs { get; }

        /// <summary>
        /// Gets or sets the library references.
        /// </summary>
        ICollection<CompileReference> References { get; set; }

        /// <summary>
        /// Gets or sets the library imports reference.
        /// </summary>
        ICollection<ILanguageLibrary> Libraries { get; set; }

        /// <summary>
        /// Gets or sets the library build path.
        /// </summary>
        string LibraryBuildPath { get; set; }
    }

    /// <summary>
    /// Direction of a switch between script mode and SDK mode; None means no switch.
    /// </summary>
    public enum ScriptModeTransition
    {
        None,
        ToSDKMode,
        ToScriptMode
    }
}
