/*
 * A saved canvas view, given either by a fixed frame rectangle or by a list of object ids whose
 * bounds define the area. ResolveRectangle turns either form into a rectangle for a given
 * document, and uses the frame when both are set. Views sort by category ignoring case and then by
 * name. Each view stores whichever of frame and objects it holds.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Extensions;
using GrasshopperIO;

namespace Grasshopper2.Doc
{
    public sealed class NamedView : IStorable, IComparable<NamedView>
    {
        #region fields

        readonly RectangleF? _frame;
        readonly Guid[] _objects;

        #endregion

        #region constructors
        public NamedView(string category, string name, RectangleF frame)
        {
            Category = category ?? string.Empty;
            Name = name ?? string.Empty;
            _frame = frame;
        }

        /// <summary>
        /// The ids are copied, and an empty sequence throws, so an object-based view has at least
        /// one id.
        /// </summary>
        public NamedView(string category, string name, global::System.Collections.Generic.IEnumerable<Guid> objects)
        {
            Category = category ?? string.Empty;
            Name = name ?? string.Empty;
            _objects = objects.ToArray();
            if (_objects.Length == 0)
            { throw new ArgumentException("At least a single object is required."); }
        }

        public NamedView(IReader reader)
        {
            Name = reader.String("Name");
            Category = reader.String("Category");

            // An entry that is missing or cannot be read leaves that part null instead of failing,
            // but at least one of the two must be read.
            try
            {
                _objects = reader.GuidArray("Objects");
            }
            catch
            {
                _objects = null;
            }

            try
            {
                _frame = reader.EtoRectangleF("Frame");
            }
            catch
            {
                _frame = null;
            }

            if (!_frame.HasValue && _objects.IsNullOrEmpty())
            { throw new StorableException("A named view requires either a focus frame or a list of objects."); }
        }

        public void Store(IWriter writer)
        {
            writer.String("Name", Name);
            writer.String("Category", Category);

            if (_frame.HasValue)
            { writer.EtoRectangleF("Frame", _frame.Value); }

            if (!_objects.IsNullOrEmpty())
            { writer.GuidArray("Objects", _objects); }
        }
        #endregion

        #region properties
        public string Name { get; }

        public string Category { get; }

        public RectangleF? Frame => _frame;

        public Guid[] Objects => _objects;
        #endregion

        #region methods
        /// <summary>
        /// Returns false when the view covers nothing in doc, that is, when none of the listed
        /// objects is found or when neither frame nor objects are set.
        /// </summary>
        public bool ResolveRectangle(Document doc, out RectangleF rectangle)
        {
            if (_frame.HasValue)
            {
                rectangle = _frame.Value;
                // A frame narrower or shorter than 10 is widened to 10 around its middle. Example:
                // X 100 with width 4 has middle 102, so X becomes 97 and width 10. The change
                // applies to the local copy, not to the stored frame.
                if (rectangle.Width < 10f)
                {
                    rectangle.X = rectangle.MiddleX - 5f;
                    rectangle.Width = 10f;
                }
                if (rectangle.Height < 10f)
                {
                    rectangle.Y = rectangle.MiddleY - 5f;
                    rectangle.Height = 10f;
                }

                return true;
            }

            if (!_objects.IsNullOrEmpty())
            {
                rectangle = RectangleF.Empty;
                // Ids not found in the document are skipped. The first object found seeds the
                // rectangle with its bounds, and later ones are unioned in.
                foreach (Guid g in _objects)
                {
                    IDocumentObject obj = doc.Objects.Find(g);
                    if (obj != null)
                    {
                        if (rectangle.IsEmpty)
                        { rectangle = obj.Attributes.Bounds; }
                        else
                        { rectangle.Union(obj.Attributes.Bounds); }
                    }
                }

                if (rectangle.IsEmpty)
                { return false; }

                // The combined bounds are adjusted by AdjustSides(20, 20) before they are
                // returned.
                rectangle = rectangle.AdjustSides(20, 20);
                return true;
            }

            rectangle = new RectangleF();
            return false;
        }
        #endregion

        #region IComparable implementation
        /// <summary>
        /// The category comparison ignores case, but the name comparison is ordinal and
        /// case-sensitive.
        /// </summary>
        public int CompareTo(NamedView other)
        {
            int r = string.Compare(Category, other.Category, StringComparison.OrdinalIgnoreCase);
            if (r != 0) { return r; }

            return string.Compare(Name, other.Name, StringComparison.Ordinal);
        }
        #endregion
    }
}
