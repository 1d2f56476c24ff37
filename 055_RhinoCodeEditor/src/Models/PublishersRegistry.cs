/*
 * Keeps a set of publisher identities. Register and Read accept only valid ones, and enumeration
 * filters out invalid ones again each time the set is read.
 */
using System.Collections;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Models;

public class PublishersRegistry : IEnumerable<PublisherIdentity>, ISerializable
{
  protected HashSet<PublisherIdentity> m_publishers = new();


  [DataConstructor] 
  public PublishersRegistry() { }

  /// <summary>
  /// Copies the given identities without checking IsValid; invalid ones stay stored but are skipped
  /// by enumeration.
  /// </summary>
  public PublishersRegistry(IEnumerable<PublisherIdentity> publishers)
  {
    m_publishers = new HashSet<PublisherIdentity>(publishers);
  }


  public void Register(PublisherIdentity? publisher)
  {
    if (publisher is null)
      return;
    if (publisher.IsValid)
      m_publishers.Add(publisher);
  }

  public void Unregister(PublisherIdentity? publisher)
  {
    if (publisher is null)
      return;
    m_publishers.Remove(publisher);
  }

  public void Clear()
  {
    m_publishers.Clear();
  }

  // IEnumerable

  IEnumerator IEnumerable.GetEnumerator()
  {
    return GetEnumerator();
  }

  // IEnumerable<PublisherIdentity>

  public IEnumerator<PublisherIdentity> GetEnumerator()
  {
    // Enumerates a fresh copy, so the registry can be changed while a caller is iterating.
    return m_publishers
      .Where(p => p.IsValid)
      .ToHashSet()
      .GetEnumerator();
  }

  // ISerializable

  public void Read(IReader reader)
  {
    // If no array can be read, the current set is kept unchanged.
    if (reader.TryReadArray(out PublisherIdentity[] array))
      m_publishers = new HashSet<PublisherIdentity>(
        array.Where(p => p.IsValid)
      );
  }

  public void Write(IWriter writer)
  {
    writer.WriteArray(m_publishers);
  }
}
