// Stand-in for the host scripting core (Rhino.Runtime.Code): a group of authors, known by one email.

namespace Rhino.Runtime.Code.Projects;

public class PublisherGroupIdentity : PublisherIdentity
{
  public PublisherGroupIdentity(string email, IEnumerable<PublisherIdentity> members)
    : base(email, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, null)
  {
    Members = members.ToArray();
  }

  public PublisherIdentity[] Members { get; }

  public override bool Equals(PublisherIdentity other)
    => other is PublisherGroupIdentity group && base.Equals(other) && Members.SequenceEqual(group.Members);

  public override int GetHashCode() => base.GetHashCode();
}
