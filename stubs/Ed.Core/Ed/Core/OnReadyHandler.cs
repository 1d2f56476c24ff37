// Stand-in for the Ed (Monaco) editor control (Ed.Core): the handler of a platform handler's OnReady event.
namespace Ed.Core
{
  public delegate void OnReadyHandler();
}
