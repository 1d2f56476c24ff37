using System;
using System.Collections.Generic;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;

using RhinoCodePlatform.GH.Display;

namespace RhinoCodePlatform.GH
{
    /// <summary>
    /// Describes a common set of properties for serialization and compiling of scripted component.
    /// </summary>
    public interface IScriptComponent
    {
        /// <summary>
        /// Identity of the component; ScriptStorage builds storage URIs from a script id in
        /// lower-case form.
        /// </summary>
        Guid Id { get; }
        Uri Base { get; }

        string Name { get; set; }

        string NickName { get; set; }

        string Description { get; set; }

        LanguageSpec LanguageSpec { get; set; }

        string Text { get; set; }
        Uri Uri { get; }

        /// <summary>
        /// The Marsh flags control marshalling of inputs, outputs and guids respectively.
        /// </summary>
        bool MarshInputs { get; set; }

        bool MarshOutputs { get; set; }

        bool MarshGuids { get; set; }

        IEnumerable<IScriptParameter> Inputs { get; }

        IEnumerable<IScriptParameter> Outputs { get; }

        IEnumerable<ILanguageLibrary> SharedLibraries { get; }
    }

    /// <summary>
    /// Defines a script parameter.
    /// </summary>
    public interface IScriptParameter
    {
        /// <summary>
        /// Gets the complex data access type.
        /// </summary>
        ScriptParamAccess Access { get; set; }

        /// <summary>
        /// Gets the pretty name of the param. Despite the name being used as the variable name, this is what is shown in the UI.
        /// </summary>
        string PrettyName { get; set; }

        /// <summary>
        /// Gets the name designation of the parameter.
        /// </summary>
        string VariableName { get; set; }

        /// <summary>
        /// Gets the description of the parameter.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Gets the managed to native code converter of the parameter.
        /// </summary>
        IParamValueConverter Converter { get; set; }

        /// <summary>
        /// Indicates whether this <see cref="IScriptParameter"/> should expand items.
        /// </summary>
        bool ExpandsItems { get; set; }

        /// <summary>
        /// Creates a new instance of <see cref="ScriptParam"/>.
        /// </summary>
        /// <returns>A new script parameter.</returns>
        ScriptParam CreateScriptParam();
    }

    /// <summary>
    /// Minimal contract for anything that has a language spec and a URI.
    /// </summary>
    public interface IScriptType
    {
        LanguageSpec LanguageSpec { get; set; }

        Uri Uri { get; }
    }

    /// <summary>
    /// Indicates a script parameter or output specialized access type.
    /// </summary>
    public enum ScriptParamAccess
    {
        /// <summary>
        /// The EnumValueName strings are the saved values. ScriptParam.Write leaves out Item, so
        /// renaming any of these breaks loading of existing data.
        /// </summary>
        [EnumValueName("item")]
        Item,

        [EnumValueName("list")]
        List,

        [EnumValueName("tree")]
        Tree
    }

    /// <summary>
    /// Indicates a script parameter or output specialized kind of input.
    /// </summary>
    public enum ScriptParamKind
    {
        [EnumValueName("default")]
        Default,

        /// <summary>
        /// "pathStr" is the saved value for PathString, and Default is never written.
        /// </summary>
        [EnumValueName("pathStr")]
        PathString
    }

    /// <summary>
    /// Indicates a script references exposure level of compile. Higher levels
    /// are more exposed. Levels are cumulatively exposed, meaning level 3 references
    /// also expose level 1 and 2 references.
    /// </summary>
    public enum ScriptExposure
    {
        [EnumValueName("level1")]
        Level1 = 1,

        [EnumValueName("level2")]
        Level2 = 2,

        [EnumValueName("level3")]
        Level3 = 3,

        [EnumValueName("level4")]
        Level4 = 4,

        /// <summary>
        /// Legacy and Excluded are negative so they stay outside the cumulative 1 to 4 exposure
        /// levels.
        /// </summary>
        [EnumValueName("legacy")]
        Legacy = -1,

        [EnumValueName("excluded")]
        Excluded = -2
    }
}
