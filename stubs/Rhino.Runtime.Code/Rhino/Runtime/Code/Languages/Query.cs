// Stand-in for the host scripting core (Rhino.Runtime.Code): Query<T>, a question a language asks before it initialises.

namespace Rhino.Runtime.Code.Languages;

public abstract class Query<T> : IProgressQuery
{
  protected Query(string message, Action<T> answered)
  {
    Message = message;
    Answered = answered;
  }

  public string Message { get; }
  public Action<T> Answered { get; }

  public abstract IProgressQueryChoice GetPreferredChoice();
}
