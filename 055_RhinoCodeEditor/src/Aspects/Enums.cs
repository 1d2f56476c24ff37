/*
 * Two enums name the trays the editor can switch between: BrowserTray and ConsoleTray. Each member
 * pairs a fixed integer with a lowercase EnumValueName string.
 */
using Rhino.Runtime.Code.Serialization;


namespace RhinoCodeEditor.Aspects
{
    public enum BrowserTray
    {
        [EnumValueName("project")]
        Project = 0,
        [EnumValueName("explorer")]
        Explorer = 1,
        [EnumValueName("search")]
        Search = 2,
        [EnumValueName("templates")]
        Templates = 3,
        [EnumValueName("examples")]
        Examples = 4,
        [EnumValueName("tests")]
        Tests = 5,
        [EnumValueName("help")]
        Help = 6
    }

    public enum ConsoleTray
    {
        [EnumValueName("terminal")]
        Terminal = 0,
        /// <summary>
        /// Diagnostics is named "problems", the same word the IEditor Problems aspect uses.
        /// </summary>
        [EnumValueName("problems")]
        Diagnostics = 1,
        [EnumValueName("breakpoints")]
        Breakpoints = 2,
        [EnumValueName("variables")]
        Variables = 3,
        [EnumValueName("watch")]
        Watch = 4,
        [EnumValueName("callstack")]
        CallStack = 5,
        /// <summary>
        /// HelpCard shares the string "help" with BrowserTray.Help, but the two are separate enums.
        /// </summary>
        [EnumValueName("help")]
        HelpCard = 6
    }
}
