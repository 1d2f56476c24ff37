namespace RhinoSplash
{
  /// <summary>
  /// An action the splash queues (CommandScheduler) until the host is ready; it runs on the UI thread.
  /// </summary>
  internal interface ISplashCommand
  {
    void Execute();
  }
}
