namespace DocumentationPlatform;

/// <summary>
/// Immutable content identifier.
/// </summary>
#pragma warning disable CA1402
public readonly struct ContentId: IEquatable<ContentId>, IComparable<ContentId>
#pragma warning restore CA1402
{
     /// <summary>
     /// Exactly one of the three fields is set, according to the content kind. For any other kind,
     /// or a default instance, none are set and the hash is 0.
     /// </summary>
     private readonly Guid _spec = Guid.Empty;
     private readonly string? _term = null;
     private readonly string? _topic = null;
     private readonly int _hash;

     /// <summary>
     /// Gets a specification identifier.
     /// </summary>
     public Guid Spec => _spec;

     /// <summary>
     /// Gets a term identifier.
     /// </summary>
     public string? Term => _term;

     /// <summary>
     /// Get a topic identifier.
     /// </summary>
     public string? Topic => _topic;

     /// <summary>
     /// Gets a value indicating whether this identifier represents a term.
     /// </summary>
     public bool IsTermIdentifier => !string.IsNullOrWhiteSpace(Term);

     /// <summary>
     /// Gets a value indicating whether this identifier represents a specification.
     /// </summary>
     public bool IsSpecIdentifier => Spec != Guid.Empty;

     /// <summary>
     /// Gets a value indicating whether this identifier represents a topic.
     /// </summary>
     public bool IsTopicIdentifier => !string.IsNullOrWhiteSpace(Topic);

     private bool HasNoKind => !IsTermIdentifier && !IsSpecIdentifier && !IsTopicIdentifier;

     /// <summary>
     /// Initializes a new instance of the <see cref="ContentId"/> class.
     /// </summary>
     /// <param name="content">The content to base the identifier on.</param>
     public ContentId(Content content)
     {
          _topic = null;
          _spec = Guid.Empty;
          _term = null;
          if (content is Term t)
          {
               _term = t.Word;
               // Each kind's hash is multiplied by a different prime, which makes collisions
               // between a term and a topic with the same name less likely. Equals checks the full
               // value anyway.
               _hash = 3037 * Term.GetHashCode();
          }
          else if (content is Spec s)
          {
               _spec = s.Id;
               _hash = 5573 * Spec.GetHashCode();
          }
          else if (content is Topic p)
          {
               _topic = p.Title;
               _hash = 7901 * Topic.GetHashCode();
          }
          else
          {
               _hash = 0;
          }
     }

     /// <summary>
     /// Test whether this identifier matches the specified content.
     /// </summary>
     /// <remarks>
     /// A match is only found if the content type matches the identifier type. Thus for instance if
     /// the identifier is a specification identifier and the content is a term, then no match is
     /// found, even if both refer to something with the same name.
     /// </remarks>
     /// <param name="content">The content to test against.</param>
     public bool Matches(Content content)
     {
          if (content is Term term && IsTermIdentifier)
          {
               return string.Equals(term.Word, Term, StringComparison.InvariantCulture);
          }
          else if (content is Spec spec && IsSpecIdentifier)
          {
               return spec.Id == Spec;
          }
          else if (content is Topic topic && IsTopicIdentifier)
          {
               return string.Equals(topic.Title, Topic, StringComparison.InvariantCulture);
          }

          return false;
     }

     /// <inheritdoc />
     public override int GetHashCode()
     {
          return _hash;
     }

     /// <inheritdoc />
     public override bool Equals(object? obj)
     {
          if (obj is ContentId id)
          {
               return Equals(id);
          }

          return false;
     }

     /// <inheritdoc />
     public bool Equals(ContentId other)
     {
          // Comparing hashes first is a fast rejection. Values of different kinds almost always
          // differ here.
          if (_hash != other._hash)
          {
               return false;
          }

          if (IsTermIdentifier)
          {
               return string.Equals(Term, other.Term, StringComparison.InvariantCulture);
          }
          else if (IsSpecIdentifier)
          {
               return Spec == other.Spec;
          }
          else if (IsTopicIdentifier)
          {
               return string.Equals(Topic, other.Topic, StringComparison.InvariantCulture);
          }

          // Identifiers with no kind are equal to each other, so default(ContentId) equals itself.
          return other.HasNoKind;
     }

     /// <inheritdoc />
     public int CompareTo(ContentId other)
     {
          // Ordering is terms first, then specs, then topics. Terms and topics use
          // culture-sensitive string CompareTo.
          if (IsTermIdentifier)
          {
               if (other.IsTermIdentifier)
               {
                    return Term.CompareTo(other.Term);
               }
               else
               {
                    return other.HasNoKind ? 1 : -1;
               }
          }

          if (IsSpecIdentifier)
          {
               if (other.IsTermIdentifier) { return 1; }

               if (other.IsSpecIdentifier)
               {
                    return Spec.CompareTo(other.Spec);
               }
               else
               {
                    return other.HasNoKind ? 1 : -1;
               }
          }

          if (IsTopicIdentifier)
          {
               if (other.IsTopicIdentifier)
               {
                    return Topic.CompareTo(other.Topic);
               }
               else
               {
                    return 1;
               }
          }

          // An identifier with no kind sorts before everything else, and compares equal to another
          // identifier with no kind.
          return other.HasNoKind ? 0 : -1;
     }
}
