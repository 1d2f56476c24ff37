/*
 * Title and location of a document as reported in a status reply.
 */
using Rhino.Runtime.Code.Platform;
using System.Text.Json.Serialization;

namespace Rhino.Runtime.Code.Remote.Responses
{
  public class StatusDocument
  {
    [JsonPropertyName("title")]
    public string Title { get; set; }
    [JsonPropertyName("location")]
    public string Location { get; set; }

    public StatusDocument()
    {
    }

    /// <summary>
    /// A null document, title or location becomes an empty string, so neither property is null
    /// after this constructor.
    /// </summary>
    public StatusDocument(IPlatformDocument platformDoc)
    {
      Title = platformDoc?.Title ?? string.Empty;
      Location = platformDoc?.Location ?? string.Empty;
    }
  }
}
