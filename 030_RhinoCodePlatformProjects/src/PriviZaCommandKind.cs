using Rhino.Runtime.Code.Serialization;

namespace RhinoCodePlatform.Projects
{
  /// <summary>
  /// Used to indicate the kind of command a command is.
  /// </summary>
  public enum PriviZaCommandKind
  {
    /// <summary>
    /// Indicates the command is registered in a normal way.
    /// </summary>
    [EnumValueName("normal")]
    Normal,

    /// <summary>
    /// Indicates the command is hidden from search, can be run from a button.
    /// </summary>
    [EnumValueName("hidden")]
    Hidden,

    /// <summary>
    /// Indicates the command can run while another command is active.
    /// </summary>
    [EnumValueName("transparent")]
    Transparent,

    /// <summary>
    /// Indicates the command is hidden from search, can be run from a button, while another command is active.
    /// </summary>
    [EnumValueName("transparent&hidden")]
    TransparentAndHidden
  }
}
