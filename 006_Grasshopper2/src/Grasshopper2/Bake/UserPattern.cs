/*
 * UserPattern is a set of optional overrides for Rhino object attributes: mode, grouping, name,
 * layer, colour, linetype, plot colour and weight, and section hatch, angle and scale. These can
 * be stored through GrasshopperIO and applied when baking into either a live RhinoDoc or a
 * File3dm. The reader constructor and Store mirror each other: a value is written only when it is
 * set, and read back only when its key is present. A missing key therefore comes back as null, or
 * as false for Group. Both AssignToAttributes overloads run the same sequence of private Assign
 * steps. Steps that need a lookup table (layer, group, linetype, section hatch) have one variant
 * for the document and one for the file, and every step leaves the attributes untouched when its
 * value is unset.
 */
using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;
using GrasshopperIO;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using System.Drawing;

namespace Grasshopper2.Bake
{
    /// <summary>
    /// Every member is an independent optional, so default(UserPattern) has all values null and
    /// Group false, and applying it changes no attribute.
    /// </summary>
    [IoId("00000000-DA40-447B-8ADD-251F20F6B5CD")]
    public struct UserPattern : IStorable
    {
        #region (De)serialization
        /// <summary>
        /// A struct constructor must assign every property, so each key falls back to null or false
        /// when the reader lacks it; older or partial records still load.
        /// </summary>
        public UserPattern(IReader reader)
        {
            if (reader.HasItem("Mode")) Mode = (ObjectMode?)reader.Integer32("Mode"); else Mode = null;
            if (reader.HasItem("Group")) Group = reader.Boolean("Group"); else Group = false;

            if (reader.HasItem("Name")) Name = reader.String("Name"); else Name = null;
            if (reader.HasItem("Layer")) Layer = reader.String("Layer"); else Layer = null;

            if (reader.HasItem("Colour")) Colour = reader.GdiColor("Colour"); else Colour = null;
            if (reader.HasItem("LineType")) LineType = reader.Integer32("LineType"); else LineType = null;
            if (reader.HasItem("PlotColour")) PlotColour = reader.GdiColor("PlotColour"); else PlotColour = null;
            if (reader.HasItem("PlotWeight")) PlotWeight = reader.Number64("PlotWeight"); else PlotWeight = null;

            if (reader.HasItem("SectionHatch")) SectionHatch = reader.Integer32("SectionHatch"); else SectionHatch = null;
            // The angle is checked with HasItemOrNode and read with Storable because Angle is
            // written as a nested storable rather than a single primitive item.
            if (reader.HasItemOrNode("SectionAngle")) SectionAngle = reader.Storable<Angle>("SectionAngle"); else SectionAngle = null;
            if (reader.HasItem("SectionScale")) SectionScale = reader.Number64("SectionScale"); else SectionScale = null;
        }

        /// <summary>
        /// Empty strings and a false Group are not written, so a round trip turns a Name of "" into
        /// null. Since AssignName ignores both, the bake result is the same.
        /// </summary>
        public void Store(IWriter writer)
        {
            if (Mode.HasValue) writer.Integer32("Mode", (int)Mode.Value);
            if (Group) writer.Boolean("Group", Group);

            if (!string.IsNullOrEmpty(Name)) writer.String("Name", Name);
            if (!string.IsNullOrEmpty(Layer)) writer.String("Layer", Layer);

            if (Colour.HasValue) writer.GdiColor("Colour", Colour.Value);
            if (LineType.HasValue) writer.Integer32("LineType", LineType.Value);
            if (PlotColour.HasValue) writer.GdiColor("PlotColour", PlotColour.Value);
            if (PlotWeight.HasValue) writer.Number64("PlotWeight", PlotWeight.Value);

            if (SectionHatch.HasValue) writer.Integer32("SectionHatch", SectionHatch.Value);
            if (SectionAngle.HasValue) writer.Storable("SectionAngle", SectionAngle.Value);
            if (SectionScale.HasValue) writer.Number64("SectionScale", SectionScale.Value);
        }
        #endregion

        #region properties
        public ObjectMode? Mode { get; set; }
        public bool Group { get; set; }

        public string? Name { get; set; }
        public string? Layer { get; set; }
        public Color? Colour { get; set; }

        public int? LineType { get; set; }
        public Color? PlotColour { get; set; }
        public double? PlotWeight { get; set; }

        public int? SectionHatch { get; set; }
        public Angle? SectionAngle { get; set; }
        public double? SectionScale { get; set; }
        #endregion

        #region assignment to attributes
        /// <summary>
        /// Order matters here. AssignSectionHatch runs after the angle and scale steps, so a hatch
        /// sentinel can replace the FromObject section source those steps set. For example, an
        /// angle plus a hatch of int.MinValue ends with the source FromLayer.
        /// </summary>
        public void AssignToAttributes(ObjectAttributes attributes, RhinoDoc document)
        {
            AssignMode(attributes);
            AssignName(attributes);
            AssignColour(attributes);
            AssignLayer(attributes, document);
            AssignGroup(attributes, document);
            AssignPlotColour(attributes);
            AssignPlotWeight(attributes);
            AssignLineType(attributes, document);
            AssignSectionAngle(attributes);
            AssignSectionScale(attributes);
            AssignSectionHatch(attributes, document);
        }
        /// <summary>
        /// Same sequence as the document overload, but layers, groups, linetypes and hatch patterns
        /// are looked up in the file's tables.
        /// </summary>
        public void AssignToAttributes(ObjectAttributes attributes, File3dm file)
        {
            AssignMode(attributes);
            AssignName(attributes);
            AssignColour(attributes);
            AssignLayer(attributes, file);
            AssignGroup(attributes, file);
            AssignPlotColour(attributes);
            AssignPlotWeight(attributes);
            AssignLineType(attributes, file);
            AssignSectionAngle(attributes);
            AssignSectionScale(attributes);
            AssignSectionHatch(attributes, file);
        }
        #endregion

        #region assignment
        private void AssignMode(ObjectAttributes attributes)
        {
            // Mode holds whatever integer was stored, cast directly to ObjectMode when it was
            // read.
            if (Mode.HasValue) attributes.Mode = Mode.Value;
        }

        private void AssignName(ObjectAttributes attributes)
        {
            // Setting the name only when it is non-empty keeps any name the attributes already
            // carry.
            if (!string.IsNullOrEmpty(Name)) attributes.Name = Name;
        }

        private void AssignColour(ObjectAttributes attributes)
        {
            if (Colour.HasValue)
            {
                // The colour source must be switched to the object; otherwise the object colour is
                // stored but the layer colour still shows.
                attributes.ColorSource = ObjectColorSource.ColorFromObject;
                attributes.ObjectColor = Colour.Value;
            }
        }

        private void AssignLayer(ObjectAttributes attributes, RhinoDoc document)
        {
            if (string.IsNullOrEmpty(Layer)) return;

            // A negative index means no layer matched the stored text. The attributes keep their
            // current layer and no layer is created.
            var index = document.Layers.FindFlexible(Layer);
            if (index >= 0) attributes.LayerIndex = index;
        }

        private void AssignLayer(ObjectAttributes attributes, File3dm file)
        {
            if (string.IsNullOrEmpty(Layer)) return;

            // Same rule as the document variant, searched in the file's layer table.
            var index = file.AllLayers.FindFlexible(Layer);
            if (index >= 0) attributes.LayerIndex = index;
        }

        private void AssignGroup(ObjectAttributes attributes, RhinoDoc document)
        {
            // Each call adds a fresh group to the document, so the same pattern applied to three
            // attribute objects produces three separate groups, not one shared group.
            if (Group) attributes.AddToGroup(document.Groups.Add());
        }

        private void AssignGroup(ObjectAttributes attributes, File3dm file)
        {
            // As with the document variant, each call adds a new group to the file's group table.
            if (Group) attributes.AddToGroup(file.AllGroups.AddGroup());
        }

        private void AssignPlotColour(ObjectAttributes attributes)
        {
            if (PlotColour.HasValue)
            {
                // As with the display colour, the plot colour applies only once its source is set
                // to the object.
                attributes.PlotColorSource = ObjectPlotColorSource.PlotColorFromObject;
                attributes.PlotColor = PlotColour.Value;
            }
        }

        private void AssignPlotWeight(ObjectAttributes attributes)
        {
            if (PlotWeight.HasValue)
            {
                attributes.PlotWeightSource = ObjectPlotWeightSource.PlotWeightFromObject;
                // The weight is passed through Clip with the bounds 0 and 1e12 before it is stored
                // on the attributes.
                attributes.PlotWeight = PlotWeight.Value.Clip(0.0, 1e12);
            }
        }

        private void AssignLineType(ObjectAttributes attributes, RhinoDoc document)
        {
            if (!LineType.HasValue) return;

            // The stored integer is cast to StandardLineTypes. A value that matches no case leaves
            // both the linetype source and the index unchanged.
            switch ((StandardLineTypes)LineType.Value)
            {
                case StandardLineTypes.ByLayer:
                    // ByLayer and ByParent change only the source and leave LinetypeIndex as it
                    // was.
                    attributes.LinetypeSource = ObjectLinetypeSource.LinetypeFromLayer;
                    break;
                case StandardLineTypes.ByParent:
                    attributes.LinetypeSource = ObjectLinetypeSource.LinetypeFromParent;
                    break;
                case StandardLineTypes.Solid:
                    attributes.LinetypeSource = ObjectLinetypeSource.LinetypeFromObject;
                    // If the table has no linetype with this name, the current index is kept, but
                    // the source has already been switched to the object.
                    attributes.LinetypeIndex = document.Linetypes.FindName("Continuous")?.Index ?? attributes.LinetypeIndex;
                    break;
                case StandardLineTypes.Hidden:
                    attributes.LinetypeSource = ObjectLinetypeSource.LinetypeFromObject;
                    attributes.LinetypeIndex = document.Linetypes.FindName("Hidden")?.Index ?? attributes.LinetypeIndex;
                    break;
                case StandardLineTypes.Border:
                    attributes.LinetypeSource = ObjectLinetypeSource.LinetypeFromObject;
                    attributes.LinetypeIndex = document.Linetypes.FindName("Border")?.Index ?? attributes.LinetypeIndex;
                    break;
                case StandardLineTypes.Center:
                    attributes.LinetypeSource = ObjectLinetypeSource.LinetypeFromObject;
                    attributes.LinetypeIndex = document.Linetypes.FindName("Center")?.Index ?? attributes.LinetypeIndex;
                    break;
                case StandardLineTypes.Dashed:
                    attributes.LinetypeSource = ObjectLinetypeSource.LinetypeFromObject;
                    attributes.LinetypeIndex = document.Linetypes.FindName("Dashed")?.Index ?? attributes.LinetypeIndex;
                    break;
                case StandardLineTypes.Dots:
                    attributes.LinetypeSource = ObjectLinetypeSource.LinetypeFromObject;
                    attributes.LinetypeIndex = document.Linetypes.FindName("Dots")?.Index ?? attributes.LinetypeIndex;
                    break;
                case StandardLineTypes.DashDot:
                    attributes.LinetypeSource = ObjectLinetypeSource.LinetypeFromObject;
                    attributes.LinetypeIndex = document.Linetypes.FindName("DashDot")?.Index ?? attributes.LinetypeIndex;
                    break;
            }
        }

        /// <summary>
        /// Same mapping as the document variant, but names are resolved in the file's linetype
        /// table.
        /// </summary>
        private void AssignLineType(ObjectAttributes attributes, File3dm file)
        {
            if (!LineType.HasValue) return;

            switch ((StandardLineTypes)LineType.Value)
            {
                case StandardLineTypes.ByLayer:
                    attributes.LinetypeSource = ObjectLinetypeSource.LinetypeFromLayer;
                    break;
                case StandardLineTypes.ByParent:
                    attributes.LinetypeSource = ObjectLinetypeSource.LinetypeFromParent;
                    break;
                case StandardLineTypes.Solid:
                    attributes.LinetypeSource = ObjectLinetypeSource.LinetypeFromObject;
                    // Solid is looked up under the name "Continuous". The other cases use a name
                    // equal to their enum member.
                    attributes.LinetypeIndex = file.AllLinetypes.FindName("Continuous")?.Index ?? attributes.LinetypeIndex;
                    break;
                case StandardLineTypes.Hidden:
                    attributes.LinetypeSource = ObjectLinetypeSource.LinetypeFromObject;
                    attributes.LinetypeIndex = file.AllLinetypes.FindName("Hidden")?.Index ?? attributes.LinetypeIndex;
                    break;
                case StandardLineTypes.Border:
                    attributes.LinetypeSource = ObjectLinetypeSource.LinetypeFromObject;
                    attributes.LinetypeIndex = file.AllLinetypes.FindName("Border")?.Index ?? attributes.LinetypeIndex;
                    break;
                case StandardLineTypes.Center:
                    attributes.LinetypeSource = ObjectLinetypeSource.LinetypeFromObject;
                    attributes.LinetypeIndex = file.AllLinetypes.FindName("Center")?.Index ?? attributes.LinetypeIndex;
                    break;
                case StandardLineTypes.Dashed:
                    attributes.LinetypeSource = ObjectLinetypeSource.LinetypeFromObject;
                    attributes.LinetypeIndex = file.AllLinetypes.FindName("Dashed")?.Index ?? attributes.LinetypeIndex;
                    break;
                case StandardLineTypes.Dots:
                    attributes.LinetypeSource = ObjectLinetypeSource.LinetypeFromObject;
                    attributes.LinetypeIndex = file.AllLinetypes.FindName("Dots")?.Index ?? attributes.LinetypeIndex;
                    break;
                case StandardLineTypes.DashDot:
                    attributes.LinetypeSource = ObjectLinetypeSource.LinetypeFromObject;
                    attributes.LinetypeIndex = file.AllLinetypes.FindName("DashDot")?.Index ?? attributes.LinetypeIndex;
                    break;
            }
        }

        private void AssignSectionAngle(ObjectAttributes attributes)
        {
            // Only the section source is switched to the object; the angle value itself is not
            // written to the attributes here.
            if (SectionAngle.HasValue) attributes.SectionAttributesSource = ObjectSectionAttributesSource.FromObject;
        }

        private void AssignSectionScale(ObjectAttributes attributes)
        {
            // As with the angle, a scale value only switches the section source to the object.
            if (SectionScale.HasValue) attributes.SectionAttributesSource = ObjectSectionAttributesSource.FromObject;
        }

        /// <summary>
        /// Two sentinels select a source instead of a pattern. int.MinValue means from layer and
        /// -0x7FFFFFFF means from sectioner, and both return before any style index is written.
        /// </summary>
        private void AssignSectionHatch(ObjectAttributes attributes, RhinoDoc document)
        {
            if (SectionHatch.HasValue)
            {
                var index = SectionHatch.Value;

                if (index == int.MinValue)
                {
                    attributes.SectionAttributesSource = ObjectSectionAttributesSource.FromLayer;
                    return;
                }
                else if (index == -0x7FFFFFFF)
                {
                    attributes.SectionAttributesSource = ObjectSectionAttributesSource.FromSectioner;
                    return;
                }

                // Negative values other than the two sentinels skip the table lookup and are
                // written unchanged as the style index.
                if (index < 0)//Standard hatch patterns
                {
                }
                else//User-defined hatch pattern
                {
                    var pattern = document.HatchPatterns.FindIndex(index);
                    // For example, a stored 5 whose pattern is missing or deleted becomes -1, and
                    // the source is still set to FromObject.
                    if (pattern is null || pattern.IsDeleted) index = -1;//Index doesn't point to a valid hatch pattern
                }

                attributes.SectionAttributesSource = ObjectSectionAttributesSource.FromObject;
                // The source is set before the index, and both are written for every non-sentinel
                // value, including -1 after a failed lookup.
                attributes.SectionStyleIndex = index;
            }
        }

        /// <summary>
        /// Same sentinel and index rules as the document variant, with user-defined patterns
        /// checked against the file's hatch pattern table.
        /// </summary>
        private void AssignSectionHatch(ObjectAttributes attributes, File3dm file)
        {
            if (SectionHatch.HasValue)
            {
                var index = SectionHatch.Value;

                if (index == int.MinValue)
                {
                    attributes.SectionAttributesSource = ObjectSectionAttributesSource.FromLayer;
                    return;
                }
                else if (index == -0x7FFFFFFF)
                {
                    attributes.SectionAttributesSource = ObjectSectionAttributesSource.FromSectioner;
                    return;
                }

                if (index < 0)//Standard hatch patterns
                {
                }
                else//User-defined hatch pattern
                {
                    var pattern = file.AllHatchPatterns.FindIndex(index);
                    // A missing or deleted pattern in the file also collapses to -1, so the
                    // attributes never point at a stale table entry.
                    if (pattern is null || pattern.IsDeleted) index = -1;//Index doesn't point to a valid hatch pattern
                }

                attributes.SectionAttributesSource = ObjectSectionAttributesSource.FromObject;
                attributes.SectionStyleIndex = index;
            }
        }
        #endregion
    }
}
