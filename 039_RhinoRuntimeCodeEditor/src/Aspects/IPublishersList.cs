/*
 * Declares a list aspect of publisher identities with membership checks, single add and remove,
 * and wholesale replacement or reset.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using System.Collections.Generic;
using Rhino.Runtime.Code.Projects;

public interface IPublishersList : IListAspect<PublisherIdentity>
{
  bool Contains(PublisherIdentity publisher);

  void Add(PublisherIdentity publisher);

  void Remove(PublisherIdentity publisher);

  void Reset(IEnumerable<PublisherIdentity> publishers);

  void Reset();
}
