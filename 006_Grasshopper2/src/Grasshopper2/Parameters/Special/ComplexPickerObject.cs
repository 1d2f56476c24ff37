/*
 * Holds a list of complex numbers as a parameter's fixed persistent data and shows them through
 * ComplexPickerAttributes. Every change to the list rebuilds the persistent data tree and asks the
 * owning document's solution for a delayed expiry. Storage writes each value under an indexed
 * "value" name. Reading collects those entries in order until the first missing index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.UI;
using Grasshopper2.Types;
using Grasshopper2.UI.Primitives;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.UI.InputPanel;
using System.Numerics;
using System.Diagnostics.CodeAnalysis;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.Parameters.Special
{
    [GrasshopperIO.IoId("A5F82040-295A-4B37-8BAC-F196A3928DBD"), Author("ObleDor")]
    public sealed class ComplexPickerObject : Parameter<Complex>, ISolutionPriority
    {
        /// <summary>
        /// Starts with a single value, the imaginary unit i.
        /// </summary>
        public ComplexPickerObject()
            : this
                (
                "cpx",
                new[]
                {
                    Complex.ImaginaryOne
                }
                )
        {
        }

        public ComplexPickerObject(string userName, params Complex[] values)
            : base(new Nomen("Complex Picker", "A picker for selecting complex numbers in the complex plane.", "Params", "Input", 0, Rank.Obscure), Access.Item)
        {
            UserName = userName;
            // A null array becomes empty, so later code never sees null here.
            _values = values ?? Array.Empty<Complex>();
            UpdatePersistentData();
        }

        protected override IAttributes CreateAttributes()
        {
            return new ComplexPickerAttributes(this);
        }

        public override void AppendToInputPanel(InputPanel panel)
        {
            AppendUserNameInput(panel);
        }

        private void UpdatePersistentData()
        {
            // Values never returns null, so the tree is built from an empty list rather than
            // failing. There is no delayed expiry while the object is not yet in a document.
            PersistentData = Garden.TreeFromList(Values);
            Document?.Solution.DelayedExpire(this);
        }

        private Complex[] _values;
        public Complex[] Values
        {
            get
            {
                return _values ?? Array.Empty<Complex>();
            }
            // Each assignment rebuilds the persistent data, even if the same array is assigned
            // again.
            internal set
            {
                _values = value;
                UpdatePersistentData();
            }
        }



        public ComplexPickerObject(GrasshopperIO.IReader reader)
            : base(reader)
        {
            List<Complex> xs = new List<Complex>();
            // Stored values 0, 1 and 2 are read in order; the check for "value" 3 fails and ends
            // the loop.
            for (int i = 0; i < int.MaxValue; i++)
            {
                if (!reader.HasItem(new GrasshopperIO.Name("value", i)))
                {
                    break;
                }

                xs.Add(reader.Complex128(new GrasshopperIO.Name("value", i)));
            }

            _values = xs.ToArray();
            (Attributes as ComplexPickerAttributes)?.UpdateGripsFromOwner();
            UpdatePersistentData();
        }

        public override void Store(GrasshopperIO.IWriter writer)
        {
            base.Store(writer);

            for (int i = 0; i < Values.Length; i++)
            {
                writer.Complex128(new GrasshopperIO.Name("value", i), Values[i]);
            }
        }
    }
}
