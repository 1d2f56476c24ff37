/*
 * Builds a NURBS surface that interpolates the Greville points of a set of section curves. Null
 * and unconvertible curves are removed first, and at least two must remain. The sections pass
 * through LoftFromPoints.EqualiseCurves, and their Greville points are concatenated section by
 * section into one list. CreateThroughPoints reads that list as a grid with one row per section
 * and maxPointCount points per row. The across-section degree comes from the optional input or,
 * failing that, the highest section degree, clamped to what the section count allows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Rhino.Collections;
using Rhino.Geometry;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Eto;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;

namespace SurfaceComponents.Freeform
{
    [IoId("00000000-a636-4098-8dc2-76cfe8c2b88b")]
    [Author("ObleDor")]
    public sealed class LoftFromGreville : Component
    {
        public LoftFromGreville()
          : base(new Nomen("Loft From Greville", "Create a surface by interpolating the greville points of a set of section curves.", "Surface", "Freeform", 5, Rank.Important)) { }

        public LoftFromGreville(IReader reader)
          : base(reader) { }

        #region io

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddCurve("Curves", "Cr", "Loft section curves. The interpolation works best when all curves have the same number of control-points.", Access.Twig);

            inputs.AddInteger("Degree", "Dg", "Optional surface degree across the section curves. If omitted, the surface U and V degrees will be the same.", new UiInteger(3, 1, 11), Access.Item, Requirement.MayBeMissing);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Loft Surface", "Sf", "Interpolated surface.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetITwig(0, out var curves);
            // -1 marks a missing degree. Any value of zero or less is later replaced by the
            // highest section degree.
            if (!access.GetItem(1, out int preferredDegree))
                preferredDegree = -1;

            var sections = CurveBroker.ToRhinoCurves(curves.NonNullItems).ToArray().RemoveAll(c => c is null);

            if (sections.Length < 2)
            {
                access.AddError($"The '{access.NameIn(0)}' input contains insufficient curves.", "At least two curves are required for an interpolated loft.");
                return;
            }

            if (sections.Length != curves.ItemCount)
                access.AddWarning($"The '{access.NameIn(0)}' input contains invalid curves.", $"Invalid or unknown curve data has been removed from the section list.");

            // Starts at 1, so sections of degree 1 still yield a usable degree.
            var maxSectionDegree = 1;
            foreach (var section in sections)
            {
                if (section != null)
                    maxSectionDegree = Math.Max(maxSectionDegree, section.Degree);
            }

            if (preferredDegree <= 0)
                preferredDegree = maxSectionDegree;

            // Clamped first to 1 through sections-1, then to 1 through 11. For example, three
            // sections with a degree of 5 give at most 2.
            access.RectifyDomain(ref preferredDegree, (1, sections.Length - 1), "degree");
            access.RectifyDomain(ref preferredDegree, (1, 11), "degree");

            var equalized = LoftFromPoints.EqualiseCurves(access, sections);
            var grevillePoints = new List<Point3d>();
            var maxPointCount = -1;
            // Stays true only if every equalised section is closed. It is passed as the closed
            // flag in the along-section direction.
            var closedSide = true;

            for (var i = 0; i < equalized.Length; i++)
            {
                closedSide &= equalized[i].IsClosed;

                var sample = equalized[i].GrevillePoints(false);
                maxPointCount = Math.Max(maxPointCount, sample.Count);
                grevillePoints.AddRange(sample);
            }

            var sectionDegree = maxSectionDegree;
            // The along-section degree is limited to one less than the longest point row. For
            // example, 4 Greville points allow a degree of at most 3.
            access.RectifyDomain(ref sectionDegree, (1, Math.Max(1, maxPointCount - 1)), "section degree");

            // The grid has sections.Length rows of maxPointCount points each. The list is read in
            // that order, so each section should contribute the same number of points.
            var section0 = Rhino.Geometry.NurbsSurface.CreateThroughPoints(grevillePoints, sections.Length, maxPointCount, preferredDegree, sectionDegree, false, closedSide);
            access.SetItem(0, section0);
        }
        #endregion
    }
}
