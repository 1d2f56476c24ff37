namespace RhinoSplash
{
  /// <summary>
  /// What the user chose in the autosave recovery form.
  /// </summary>
  internal enum RecoveryAction
  {
    None,
    OpenBackup,
    OpenOriginal,
    OpenBoth
  }
}
