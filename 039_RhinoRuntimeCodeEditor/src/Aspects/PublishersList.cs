using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Defines a list of publisher identities.
/// </summary>
/// <seealso cref="IPublishersList"/>
public class PublishersList : ListAspect<PublisherIdentity>, IPublishersList
{

    /// <summary>
    /// Initializes a new <see cref="PublishersList"/> instance.
    /// </summary>
    [DataConstructor]
    public PublishersList() : base() { }

    /// <summary>
    /// Initializes a new <see cref="PublishersList"/> instance.
    /// </summary>
    /// <param name="publishers">The publishers to add.</param>
    public PublishersList(IEnumerable<PublisherIdentity> publishers) : base(publishers) { }

    /// <inheritdoc />
    public bool Contains(PublisherIdentity publisher)
    {
        // Relies on the list's equality for publishers; null is passed straight to the list.
        return m_items.Contains(publisher);
    }

    /// <inheritdoc />
    public void Add(PublisherIdentity publisher)
    {
        // Null is ignored silently; invalid or duplicate publishers are dropped as well, so the
        // list holds each valid identity at most once.
        if (publisher is null)
            return;
        if (publisher.IsValid && !m_items.Contains(publisher))
            m_items.Add(publisher);
    }

    /// <inheritdoc />
    public void Remove(PublisherIdentity publisher)
    {
        if (publisher is null)
            return;
        // Removing a publisher that is not present leaves the list unchanged.
        m_items.Remove(publisher);
    }

    /// <inheritdoc />
    public void Reset(IEnumerable<PublisherIdentity>? publishers)
    {
        m_items.Reset(publishers);
    }

    /// <inheritdoc />
    public new void Reset()
    {
        m_items.Reset();
    }

    /// <inheritdoc />
    public override void Read(IReader reader)
    {
        using var ra = reader.ToArray<PublisherIdentity>();
        // Invalid identities read from storage are filtered out so the list keeps the same rule as
        // Add; if the array cannot be read the current items stay as they are.
        if (ra.TryReadArray(out var items))
            m_items.ReplaceAny(items.Where(p => p.IsValid));
    }

    /// <inheritdoc />
    public override void Write(IWriter writer)
    {
        // An empty list writes nothing at all, so no array entry appears for it in the output.
        if (Count > 0)
        {
            using var wa = writer.ToArray<PublisherIdentity>();
            wa.WriteArray([.. m_items]);
        }
    }
}
