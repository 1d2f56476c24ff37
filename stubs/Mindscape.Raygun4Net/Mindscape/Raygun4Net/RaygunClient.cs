// Stand-in for Raygun4Net (Mindscape.Raygun4Net): RaygunClient, which sends exception reports to the Raygun
// service. There is no reporting server here: it keeps its settings and sends nothing.
using System;
using System.Threading.Tasks;

namespace Mindscape.Raygun4Net
{
  public class RaygunClient
  {
    public RaygunClient(string apiKey)
    {
      ApiKey = apiKey;
    }

    public string ApiKey { get; }
    public string ApplicationVersion { get; set; }
    public string User { get; set; }

    public Task SendInBackground(Exception exception) => Task.CompletedTask;
  }
}
