using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SolbeLor
{
  /// <summary>
  /// A plain list subclass that gives GetEventLogs a named collection type.
  /// </summary>
  public class EventLogCollection : List<EventLogLine>
  {

  }

  [DataContract]
  public class EventLogLine
  {
    /// <summary>
    /// UTC
    /// </summary>
    [DataMember]
    public System.DateTime UtcDate { get; set; }
    [DataMember]
    public LogLevel LogLevel { get; set; }
    [DataMember]
    public string Message { get; set; }
    /// <summary>
    /// Records which service build wrote the line.
    /// </summary>
    [DataMember]
    public System.Version ServiceVersion { get; set; }
    [DataMember]
    public System.Guid HostId { get; set; }
    /// <summary>
    /// Defaults to empty if anonomous
    /// </summary>
    [DataMember]
    public System.Guid UserId { get; set; }
    /// <summary>
    /// Defaults to empty if not set
    /// </summary>
    [DataMember]
    public string UserEmail { get; set; }
  }
}
