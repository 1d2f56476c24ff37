using System;

using DocumentationPlatform;

namespace Grasshopper.Documentation
{
    /// <summary>
    /// This structured type represents a way to keep track of a <see cref="Content"/> without
    /// strictly holding a reference to it. Currently, this type handles <see cref="Term"/>,
    /// <see cref="Spec"/> and <see cref="Topic"/> objects.
    /// </summary>
    public readonly struct ContentIdentifier
        : IEquatable<ContentIdentifier>, IComparable<ContentIdentifier>
    {
        /// <summary>
        /// Only the field for the content's own kind is set; other content leaves all three empty,
        /// an identifier that matches nothing.
        /// </summary>
        public ContentIdentifier(Content content)
        {
            Term = null;
            Spec = Guid.Empty;
            Topic = null;

            switch (content)
            {
                case Term term: Term = term.Word; break;
                case Spec spec: Spec = spec.Id; break;
                case Topic topic: Topic = topic.Title; break;
            }
        }

        public Guid Spec { get; }
        public string Term { get; }
        public string Topic { get; }

        public bool IsTermIdentifier => !string.IsNullOrWhiteSpace(Term);
        public bool IsSpecIdentifier => Spec != Guid.Empty;
        public bool IsTopicIdentifier => !string.IsNullOrWhiteSpace(Topic);

        /// <summary>
        /// A content matches only when its kind agrees with the identifier's populated field.
        /// </summary>
        public bool Matches(Content content)
        {
            switch (content)
            {
                case Term term when IsTermIdentifier:
                    return string.Equals(term.Word, Term, StringComparison.InvariantCulture);

                case Spec spec when IsSpecIdentifier:
                    return spec.Id == Spec;

                case Topic topic when IsTopicIdentifier:
                    return string.Equals(topic.Title, Topic, StringComparison.InvariantCulture);
            }

            return false;
        }
        /// <summary>
        /// Empty strings stand in for null so an identifier with no term or topic can still be
        /// hashed.
        /// </summary>
        public override int GetHashCode() => Spec.GetHashCode() ^ (Term ?? string.Empty).GetHashCode() ^ (Topic ?? string.Empty).GetHashCode();
        public override bool Equals(object obj)
        {
            if (obj is ContentIdentifier id)
                return Equals(id);
            return false;
        }
        /// <summary>
        /// Equality checks only this instance's own kind, in order term, spec, topic; an empty
        /// identifier equals another empty one.
        /// </summary>
        public bool Equals(ContentIdentifier other)
        {
            if (IsTermIdentifier) return string.Equals(Term, other.Term, StringComparison.InvariantCulture);
            if (IsSpecIdentifier) return Spec == other.Spec;
            if (IsTopicIdentifier) return string.Equals(Topic, other.Topic, StringComparison.InvariantCulture);

            return !(other.IsTermIdentifier || other.IsSpecIdentifier || other.IsTopicIdentifier);
        }

        /// <summary>
        /// Sort order: terms first, then specs, then topics, with empty identifiers placed before
        /// the others.
        /// </summary>
        public int CompareTo(ContentIdentifier other)
        {
            if (IsTermIdentifier)
            {
                if (other.IsTermIdentifier)
                    return Term.CompareTo(other.Term);

                return other.IsSpecIdentifier || other.IsTopicIdentifier ? -1 : 1;
            }

            if (IsSpecIdentifier)
            {
                if (other.IsTermIdentifier) return 1;
                if (other.IsSpecIdentifier) return Spec.CompareTo(other.Spec);

                return other.IsTopicIdentifier ? -1 : 1;
            }

            if (IsTopicIdentifier)
            {
                // Intentional as topics are the worst sorting category anyway
                // topic guides go absolutely last.

                if (other.IsTopicIdentifier) return Topic.CompareTo(other.Topic);

                return 1;
            }


            // An empty identifier reports itself as smaller than any non-empty one.
            return other.IsTermIdentifier || other.IsSpecIdentifier || other.IsTopicIdentifier ? -1 : 0;
        }
    }
}
