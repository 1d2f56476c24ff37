namespace RhinoGreet
{
  /// <summary>
  /// Selects which file list the utility surface shows.
  /// </summary>
  enum UtilityMode
  {
    ChooseTemplate,
    ChooseRecents
  }

  /// <summary>
  /// The pages of the greeting.
  /// </summary>
  enum GreetPage
  {
    Utility,
    /// <summary>
    /// Values keep their declared order, so any stored or compared integer form depends on it.
    /// </summary>
    Reserved,
    Options,
    Marcom,
    About
  }

  /// <summary>
  /// The licensing kind of the running product.
  /// </summary>
  enum ProductLicense
  {
    ZooCloud,
    ZooLAN,
    Standalone
  }

  /// <summary>
  /// The build tier of the running product.
  /// </summary>
  enum ProductBuild
  {
    Unknown,
    WIP,
    BETA,
    Commercial
  }

  /// <summary>
  /// Severity of an expiration warning.
  /// </summary>
  enum ExpireWarning
  {
    Inform,
    Warn,
    LastCall
  }
}
