using System;
using GrasshopperIO;
using Grasshopper2.Doc;

namespace Grasshopper2.Animation
{
    /// <summary>
    /// Binds an animatable object to the limiting state it ends up in.
    /// <para>
    /// Only the object and the explicitly edited limits are stored.
    /// </para>
    /// </summary>
    public sealed class AnimationBinding : IStorable
    {
        public AnimationBinding(Guid objectId)
        {
            ObjectId = objectId;
            Enabled = true;
        }

        /// <summary>
        /// Start and End are written only when non-null, so their presence is checked before
        /// reading. An absent limit comes back as null and the object keeps reporting its own.
        /// </summary>
        public AnimationBinding(IReader reader)
        {
            ObjectId = reader.Guid128(name: nameof(ObjectId));
            Enabled = reader.Boolean(name: nameof(Enabled));
            if (reader.HasItemOrNode(name: nameof(Start)))
                Start = reader.Storable<IObjectState>(name: nameof(Start));
            if (reader.HasItemOrNode(name: nameof(End)))
                End = reader.Storable<IObjectState>(name: nameof(End));
        }

        public void Store(IWriter writer)
        {
            writer.Guid128(name: nameof(ObjectId), ObjectId);
            writer.Boolean(name: nameof(Enabled), Enabled);
            // Null limits are left out rather than written as empty entries. The reader
            // constructor relies on this to restore them as null.
            if (Start is not null)
                writer.Storable(name: nameof(Start), Start);
            if (End is not null)
                writer.Storable(name: nameof(End), End);
        }

        /// <summary>Guid of the animated object.</summary>
        public Guid ObjectId { get; }

        /// <summary>False leaves this object where it is frame by frame.</summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// State applied at the start of the animation, or null to let the object report its own.
        /// </summary>
        public IObjectState? Start { get; set; }

        /// <summary>
        /// State applied at the end of the animation, or null to let the object report its own.
        /// </summary>
        public IObjectState? End { get; set; }

        /// <summary>Seeds whichever limit is null from the object's current state, without overwriting an edit.</summary>
        public void SeedLimits(IAnimatableObject animatable)
        {
            if (animatable is null) return;
            animatable.GetCurrentState(out IObjectState start, out IObjectState end);
            Start ??= start;
            End ??= end;
        }

        /// <summary>
        /// Resolves both limits, preferring the stored ones over the object's own report.
        /// </summary>
        /// <returns>True only when both limits are stored on this binding.</returns>
        public bool ResolveLimits(IAnimatableObject animatable, out IObjectState? start, out IObjectState? end)
        {
            // Both outputs are cleared first, so the early return on a null object leaves them
            // null.
            start = null;
            end = null;
            if (animatable is null) return false;
            animatable.GetCurrentState(out IObjectState reportedStart, out IObjectState reportedEnd);
            start = Start ?? reportedStart;
            end = End ?? reportedEnd;
            // The outputs are filled from the report either way; the result only tells whether
            // both limits came from this binding.
            return Start is not null && End is not null;
        }

        /// <summary>The animatable object this binds to, or null when it is missing or lost its capability.</summary>
        public IAnimatableObject? Resolve(Document document)
        {
            if (document is null) return null;
            // An object that is present but reports CanAnimate as false resolves to null, the same
            // as one that is gone.
            return document.Objects.Find(ObjectId) is IAnimatableObject animatable && animatable.CanAnimate
                ? animatable
                : null;
        }

        /// <summary>
        /// Display name of the bound object for listing it, since the guid alone is meaningless to a user.
        /// Falls back to naming the missing object rather than returning nothing, so the list still shows a row.
        /// </summary>
        public string ResolveName(Document document)
        {
            IDocumentObject? obj = document?.Objects.Find(ObjectId);
            if (obj is null) return "<missing object>";
            string name = obj.DisplayName;
            // A blank display name falls back to the type name.
            return string.IsNullOrWhiteSpace(name) ? obj.Nomen.Name : name;
        }
    }
}
