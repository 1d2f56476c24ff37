// Stand-in for the host SDK's command line: the answers the host example gives to prompts. There is
// no such class in the host SDK; the Get* classes read their answers from here.
using System;
using System.Collections.Generic;

namespace Rhino.Input
{
  public static class HostInput
  {
    static readonly Queue<string> g_answers = new Queue<string>();
    internal static int g_active_gets;
    internal static Type g_active_kind;

    /// <summary>Hook for the host example: queues an answer ("x,y,z", a number, an option name or "Name=Value", a string, object ids; "" is Enter).</summary>
    public static void Enqueue(string answer) => g_answers.Enqueue(answer ?? string.Empty);

    /// <summary>Hook for the host example: asked for an answer with the prompt when the queue is empty; null answers cancel.</summary>
    public static Func<string, string> Reader { get; set; }

    /// <summary>Next answer, or null (cancel) when there is none.</summary>
    internal static string Next(string prompt)
    {
      if (g_answers.Count > 0)
        return g_answers.Dequeue();
      return Reader?.Invoke(prompt);
    }
  }
}
