namespace RhinoCodeEditor;

/// <summary>
/// Defines filter actions.
/// </summary>
public enum BrowserFilterAction
{
    /// <summary>
    /// Values are distinct bits, yet the enum is not marked Flags.
    /// </summary>
    Default = 0x0,

    Include = 0x2,

    Exclude = 0x4
}
