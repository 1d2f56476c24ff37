/*
 * Turns a Skin into a dictionary of values keyed by composed PropertyId flags, and builds a Skin
 * back from such keyed values. Capture walks shape, shades, grips, wires, messaging, canvas and
 * icons, and writes one entry per property under a key made by OR-ing mode, family, role and
 * variant. Build reads the same keys through a callback and takes parts that have no key from a
 * basis skin. The four kind tables drive both directions, so their order decides the positional
 * arguments Build passes to the Shades, GripsSkin and WiresSkin constructors. Optional keys
 * (overlay, selection, dash, core) are gated by the same SkinProperties checks on both sides, so
 * the keys Build reads match the keys Capture writes.
 */
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.UI.Skinning
{
    internal static class SkinMapping
    {
        #region table

        /// <summary>
        /// Build places shades[0] to shades[6] into the Shades constructor by position in this
        /// order, so reordering this table moves shades into the wrong slots.
        /// </summary>
        private static readonly ShadeKind[] ShadeKinds = new[]
        {
            ShadeKind.Normal, ShadeKind.Hidden, ShadeKind.Disabled, ShadeKind.NormalSelected,
            ShadeKind.HiddenSelected, ShadeKind.DisabledSelected, ShadeKind.Tentative
        };

        /// <summary>
        /// Build passes grips[0] to grips[2] to GripsSkin in this order.
        /// </summary>
        private static readonly GripKind[] GripKinds = new[]
        {
            GripKind.Normal, GripKind.Disabled, GripKind.Tentative
        };

        /// <summary>
        /// Build hands the edges array to WiresSkin indexed in this order.
        /// </summary>
        private static readonly WireKind[] WireKinds = new[]
        {
            WireKind.Null, WireKind.Item, WireKind.Twig, WireKind.Tree, WireKind.Disabled, WireKind.Tentative
        };

        /// <summary>
        /// Build hands the colours array to WiresSkin indexed in this order.
        /// </summary>
        private static readonly WireGroup[] WireGroups = new[]
        {
            WireGroup.Data, WireGroup.Null, WireGroup.Disabled, WireGroup.Tentative
        };

        #endregion

        #region enum composition

        /// <summary>The pseudo variants a <see cref="ShadeKind"/> names.</summary>
        public static PropertyId ToVariant(ShadeKind kind)
        {
            // Selected kinds combine the base flag with Selected, so HiddenSelected yields
            // Hidden|Selected, while Normal yields None and its keys carry no variant bits. Values
            // outside the listed kinds throw.
            switch (kind) {
            case ShadeKind.Normal:
                return PropertyId.None;
            case ShadeKind.Hidden:
                return PropertyId.Hidden;
            case ShadeKind.Disabled:
                return PropertyId.Disabled;
            case ShadeKind.NormalSelected:
                return PropertyId.Selected;
            case ShadeKind.HiddenSelected:
                return PropertyId.Hidden | PropertyId.Selected;
            case ShadeKind.DisabledSelected:
                return PropertyId.Disabled | PropertyId.Selected;
            case ShadeKind.Tentative:
                return PropertyId.Tentative;
            default:
                throw new System.ArgumentOutOfRangeException(nameof(kind));
            }
        }

        /// <summary>
        /// Normal maps to None, so normal grip keys carry only mode, family and role.
        /// </summary>
        public static PropertyId ToVariant(GripKind kind)
        {
            switch (kind) {
            case GripKind.Normal:
                return PropertyId.None;
            case GripKind.Disabled:
                return PropertyId.Disabled;
            case GripKind.Tentative:
                return PropertyId.Tentative;
            default:
                throw new System.ArgumentOutOfRangeException(nameof(kind));
            }
        }

        /// <summary>
        /// Null, Disabled and Tentative share flags with the WireKind mapping, but group keys use
        /// the Colour role and kind keys use Width, Dash and core roles, so the keys stay apart.
        /// </summary>
        public static PropertyId ToVariant(WireGroup group)
        {
            switch (group) {
            case WireGroup.Data:
                return PropertyId.Data;
            case WireGroup.Null:
                return PropertyId.Null;
            case WireGroup.Disabled:
                return PropertyId.Disabled;
            case WireGroup.Tentative:
                return PropertyId.Tentative;
            default:
                throw new System.ArgumentOutOfRangeException(nameof(group));
            }
        }

        /// <summary>
        /// Maps a wire kind to the variant used in width, dash and core keys.
        /// </summary>
        public static PropertyId ToVariant(WireKind kind)
        {
            switch (kind) {
            case WireKind.Null:
                return PropertyId.Null;
            case WireKind.Item:
                return PropertyId.Item;
            case WireKind.Twig:
                return PropertyId.Twig;
            case WireKind.Tree:
                return PropertyId.Tree;
            case WireKind.Disabled:
                return PropertyId.Disabled;
            case WireKind.Tentative:
                return PropertyId.Tentative;
            default:
                throw new System.ArgumentOutOfRangeException(nameof(kind));
            }
        }

        /// <summary>
        /// Keys are a plain bitwise OR, so two properties get distinct keys only while their parts
        /// don't share bits. For example, Id(mode, Shade, Apex, Hidden|Selected) is one flag value
        /// holding all five bits.
        /// </summary>
        private static PropertyId Id(PropertyId mode, PropertyId family, PropertyId role, PropertyId variant = PropertyId.None)
        {
            return mode | family | role | variant;
        }

        #endregion

        #region capture

        /// <summary>
        /// Record every assignable <see cref="PropertyId"/> of <paramref name="skin"/> into <paramref name="into"/>, stamped
        /// with <paramref name="mode"/>.
        /// </summary>
        public static void Capture(Skin skin, PropertyId mode, Dictionary<PropertyId, SkinValue> into)
        {
            // Both arguments are dereferenced below, so null fails here with a named argument
            // instead.
            if (skin == null) throw new System.ArgumentNullException(nameof(skin));
            if (into == null) throw new System.ArgumentNullException(nameof(into));

            Shape shape = skin.Shape;
            // Only the upper-left corner radius is recorded, and Build passes that single number
            // to WithCorners.
            into[Id(mode, PropertyId.Shape, PropertyId.Corners)] = SkinValue.From(shape.Corners.UpperLeft);
            into[Id(mode, PropertyId.Shape, PropertyId.Thickness)] = SkinValue.From(shape.Thickness);
            into[Id(mode, PropertyId.Shape, PropertyId.Bar)] = SkinValue.From(shape.Bar);

            // Every shade kind writes apex, slab, edge and text, and writes an overlay only when
            // its variant supports one.
            foreach (ShadeKind kind in ShadeKinds)
            {
                Shade shade = skin.Shades[kind];
                PropertyId variant = ToVariant(kind);
                into[Id(mode, PropertyId.Shade, PropertyId.Apex, variant)] = SkinValue.From(shade.Apex);
                into[Id(mode, PropertyId.Shade, PropertyId.Slab, variant)] = SkinValue.From(shade.Slab);
                into[Id(mode, PropertyId.Shade, PropertyId.Edge, variant)] = SkinValue.From(shade.Edge);
                into[Id(mode, PropertyId.Shade, PropertyId.Text, variant)] = SkinValue.From(shade.Text);
                // The overlay is stored as one colour with the fill's alpha already applied; see
                // OverlayColour.
                if (SkinProperties.HasOverlay(variant))
                    into[Id(mode, PropertyId.Shade, PropertyId.Overlay, variant)] = SkinValue.From(OverlayColour(shade.Overlay));
            }

            // Each grip kind writes inner and outer colours and a radius.
            foreach (GripKind kind in GripKinds)
            {
                GripSkin grip = skin.Grips[kind];
                PropertyId variant = ToVariant(kind);
                into[Id(mode, PropertyId.Grips, PropertyId.Inner, variant)] = SkinValue.From(grip.Inner);
                into[Id(mode, PropertyId.Grips, PropertyId.Outer, variant)] = SkinValue.From(grip.Outer);
                into[Id(mode, PropertyId.Grips, PropertyId.Radius, variant)] = SkinValue.From(grip.Radius);
            }

            // Every group writes its normal colour. When HasSelection allows it, the selected
            // colour goes under the variant with Selected added, e.g. Data and Data|Selected.
            foreach (WireGroup group in WireGroups)
            {
                WireColours colours = skin.Wires.Colours(group);
                PropertyId variant = ToVariant(group);
                into[Id(mode, PropertyId.Wires, PropertyId.Colour, variant)] = SkinValue.From(colours.Normal);
                if (SkinProperties.HasSelection(variant))
                    into[Id(mode, PropertyId.Wires, PropertyId.Colour, variant | PropertyId.Selected)] = SkinValue.From(colours.Selected);
            }
            into[Id(mode, PropertyId.Wires, PropertyId.Glow)] = SkinValue.From(skin.Wires.Glow);

            // Every wire kind writes its outer width. The dash is written only when HasDash holds,
            // and core width and core dash only when HasCore holds.
            foreach (WireKind kind in WireKinds)
            {
                WireEdges edges = skin.Wires.Edges(kind);
                PropertyId variant = ToVariant(kind);
                into[Id(mode, PropertyId.Wires, PropertyId.Width, variant)] = SkinValue.From(edges.Outer.Width);
                if (SkinProperties.HasDash(variant))
                    into[Id(mode, PropertyId.Wires, PropertyId.Dash, variant)] = SkinValue.From(DashOf(edges.Outer));
                if (SkinProperties.HasCore(variant))
                {
                    // A missing inner edge is recorded as width 0 and an empty dash. Build treats
                    // a core width of 0.05 or less as no inner edge, so a missing core comes back
                    // as null.
                    into[Id(mode, PropertyId.Wires, PropertyId.InnerWidth, variant)] = SkinValue.From(edges.Inner?.Width ?? 0f);
                    into[Id(mode, PropertyId.Wires, PropertyId.CoreDash, variant)] = SkinValue.From(DashOf(edges.Inner));
                }
            }

            MessagingSkin messaging = skin.Messaging;
            into[Id(mode, PropertyId.Messaging, PropertyId.Info)] = SkinValue.From(messaging.Info);
            into[Id(mode, PropertyId.Messaging, PropertyId.Warning)] = SkinValue.From(messaging.Warning);
            into[Id(mode, PropertyId.Messaging, PropertyId.Error)] = SkinValue.From(messaging.Error);

            CanvasSkin canvas = skin.Canvas;
            // The Paper key holds the canvas foreground. Build passes it back in the same
            // constructor position.
            into[Id(mode, PropertyId.Canvas, PropertyId.Paper)] = SkinValue.From(canvas.Foreground);
            into[Id(mode, PropertyId.Canvas, PropertyId.Background)] = SkinValue.From(canvas.Background);
            into[Id(mode, PropertyId.Canvas, PropertyId.Edge)] = SkinValue.From(canvas.Edge);
            into[Id(mode, PropertyId.Canvas, PropertyId.GridThin)] = SkinValue.From(canvas.GridSkin.ThinColour);
            into[Id(mode, PropertyId.Canvas, PropertyId.GridThick)] = SkinValue.From(canvas.GridSkin.ThickColour);
            // Grid frequencies are stored as doubles because SkinValue holds numbers that way.
            // Build rounds them back to int.
            into[Id(mode, PropertyId.Canvas, PropertyId.GridColumns)] = SkinValue.From((double)canvas.GridSkin.HorizontalFrequency);
            into[Id(mode, PropertyId.Canvas, PropertyId.GridRows)] = SkinValue.From((double)canvas.GridSkin.VerticalFrequency);
            into[Id(mode, PropertyId.Canvas, PropertyId.GridWidth)] = SkinValue.From(canvas.GridSkin.Cell.Width);
            into[Id(mode, PropertyId.Canvas, PropertyId.GridHeight)] = SkinValue.From(canvas.GridSkin.Cell.Height);

            // Writes one colour for every pairing of icon role and icon shade, each resolved
            // through IconColour.
            IconPalette palette = skin.Icons.Palette;
            foreach (PropertyId role in SkinProperties.IconColourRoles)
                foreach (PropertyId shade in SkinProperties.IconShades)
                    into[Id(mode, PropertyId.Icons, role, shade)] = SkinValue.From(IconColour(palette, role, shade));
            into[Id(mode, PropertyId.Icons, PropertyId.Filter)] = SkinValue.From(skin.Icons.Filter);
        }

        /// <summary>One icon colour named by its role and shade.</summary>
        public static Color IconColour(IconPalette palette, PropertyId role, PropertyId shade)
        {
            // Chooses by role first and then by shade. Any shade other than Shine, Light or Dark,
            // such as None, returns the role's base colour. A role outside the four throws.
            switch (role) {
            case PropertyId.Input:
                if (shade == PropertyId.Shine) return palette.InputShine;
                if (shade == PropertyId.Light) return palette.InputLight;
                if (shade == PropertyId.Dark) return palette.InputDark;
                return palette.Input;
            case PropertyId.Output:
                if (shade == PropertyId.Shine) return palette.OutputShine;
                if (shade == PropertyId.Light) return palette.OutputLight;
                if (shade == PropertyId.Dark) return palette.OutputDark;
                return palette.Output;
            case PropertyId.Analysis:
                if (shade == PropertyId.Shine) return palette.AnalysisShine;
                if (shade == PropertyId.Light) return palette.AnalysisLight;
                if (shade == PropertyId.Dark) return palette.AnalysisDark;
                return palette.Analysis;
            case PropertyId.Symbolic:
                if (shade == PropertyId.Shine) return palette.SymbolicShine;
                if (shade == PropertyId.Light) return palette.SymbolicLight;
                if (shade == PropertyId.Dark) return palette.SymbolicDark;
                return palette.Symbolic;
            default:
                throw new System.ArgumentOutOfRangeException(nameof(role));
            }
        }

        private static float[] DashOf(EdgeDescription edge)
        {
            // A null edge, a solid edge or a missing dash gives an empty array. Otherwise the dash
            // array is cloned, so the captured value does not share the edge's array.
            return edge == null || edge.IsSolid || edge.Dash == null ? new float[0] : (float[])edge.Dash.Dashes.Clone();
        }

        /// <summary>The overlay colour a <see cref="FillDescription"/> names: its first colour at its own <see cref="FillDescription.Alpha"/>.</summary>
        private static Color OverlayColour(FillDescription fill)
        {
            // The first colour's alpha is scaled by the fill alpha, e.g. A 0.8 with Alpha 0.5
            // gives 0.4. An unassigned fill gives transparent black, which Build turns back into a
            // default fill because its alpha is not above 0.001.
            return fill.IsAssigned ? fill.Colour0.WithA(fill.Colour0.A * fill.Alpha) : new Color(0f, 0f, 0f, 0f);
        }

        #endregion

        #region build

        /// <summary>
        /// Build a concrete <see cref="Skin"/> over <paramref name="basis"/>, each property of <paramref name="mode"/> read
        /// through <paramref name="value"/>.
        /// </summary>
        public static Skin Build(Skin basis, PropertyId mode, System.Func<PropertyId, SkinValue> value)
        {
            // The basis supplies values that have no keys and value supplies every key, so neither
            // may be null.
            if (basis == null) throw new System.ArgumentNullException(nameof(basis));
            if (value == null) throw new System.ArgumentNullException(nameof(value));

            // These local readers close over mode and value, so every lookup below uses the same
            // mode. Pattern turns a missing dash into an empty array, which WithStroke treats as
            // solid.
            Color Colour(PropertyId family, PropertyId role, PropertyId variant = PropertyId.None) => value(Id(mode, family, role, variant)).ToEto();
            float Wide(PropertyId family, PropertyId role, PropertyId variant = PropertyId.None) => (float)value(Id(mode, family, role, variant)).Number;
            float[] Pattern(PropertyId role, PropertyId variant) => value(Id(mode, PropertyId.Wires, role, variant)).Dash ?? new float[0];

            // Starts from the basis shape and replaces only corners, thickness and bar.
            var shape = basis.Shape.WithCorners(Wide(PropertyId.Shape, PropertyId.Corners))
                .WithThickness(Wide(PropertyId.Shape, PropertyId.Thickness))
                .WithBar(Wide(PropertyId.Shape, PropertyId.Bar));

            // Filled in parallel with ShadeKinds, so index i belongs to ShadeKinds[i].
            var shades = new Shade[ShadeKinds.Length];
            for (int i = 0; i < ShadeKinds.Length; i++)
            {
                PropertyId variant = ToVariant(ShadeKinds[i]);
                // Overlay keys are read only where Capture wrote them. An alpha of 0.001 or less,
                // or an unsupported variant, yields a default fill.
                Color overlay = SkinProperties.HasOverlay(variant) ? Colour(PropertyId.Shade, PropertyId.Overlay, variant) : Colors.Transparent;
                shades[i] = new Shade(
                    Colour(PropertyId.Shade, PropertyId.Apex, variant),
                    Colour(PropertyId.Shade, PropertyId.Slab, variant),
                    Colour(PropertyId.Shade, PropertyId.Edge, variant),
                    Colour(PropertyId.Shade, PropertyId.Text, variant),
                    overlay.A > 0.001f ? FillDescription.Solid(overlay) : default);
            }

            // Grips are rebuilt entirely from keyed values in GripKinds order.
            var grips = new GripSkin[GripKinds.Length];
            for (int i = 0; i < GripKinds.Length; i++)
            {
                PropertyId variant = ToVariant(GripKinds[i]);
                grips[i] = new GripSkin(Colour(PropertyId.Grips, PropertyId.Inner, variant),
                    Colour(PropertyId.Grips, PropertyId.Outer, variant),
                    Wide(PropertyId.Grips, PropertyId.Radius, variant));
            }

            // Groups without a selection key keep the basis skin's selected colour, since Capture
            // stored none for them.
            var colours = new WireColours[WireGroups.Length];
            for (int i = 0; i < WireGroups.Length; i++)
            {
                PropertyId variant = ToVariant(WireGroups[i]);
                WireColours basisColours = basis.Wires.Colours(WireGroups[i]);
                Color normal = Colour(PropertyId.Wires, PropertyId.Colour, variant);
                colours[i] = SkinProperties.HasSelection(variant) ? new WireColours(normal, Colour(PropertyId.Wires, PropertyId.Colour, variant | PropertyId.Selected))
                    : new WireColours(normal, basisColours.Selected);
            }

            // Each wire kind starts from the basis edges, which supply caps, dash offsets and any
            // values with no keys.
            var edges = new WireEdges[WireKinds.Length];
            for (int i = 0; i < WireKinds.Length; i++)
            {
                PropertyId variant = ToVariant(WireKinds[i]);
                WireEdges basisEdges = basis.Wires.Edges(WireKinds[i]);
                // Kinds without dash keys keep the basis outer dash pattern.
                float[] dash = SkinProperties.HasDash(variant) ? Pattern(PropertyId.Dash, variant) : DashOf(basisEdges.Outer);
                var outer = WithStroke(basisEdges.Outer, Wide(PropertyId.Wires, PropertyId.Width, variant), dash);

                // Kinds without core keys keep the basis inner edge unchanged.
                EdgeDescription inner = basisEdges.Inner;
                if (SkinProperties.HasCore(variant))
                {
                    float innerWidth = Wide(PropertyId.Wires, PropertyId.InnerWidth, variant);
                    // A width of 0.05 or less drops the core, e.g. 0.03 gives null. A width of 1.5
                    // with no basis inner edge builds from a fresh round-capped edge and uses the
                    // stored core dash.
                    inner = innerWidth > 0.05f ? WithStroke(basisEdges.Inner ?? new EdgeDescription(innerWidth, global::Eto.Drawing.PenLineCap.Round), innerWidth, Pattern(PropertyId.CoreDash, variant)) : null;
                }

                edges[i] = new WireEdges(outer, inner);
            }

            // The three message colours are read in Info, Warning, Error order to match the
            // constructor.
            var messaging = new MessagingSkin(Colour(PropertyId.Messaging, PropertyId.Info), Colour(PropertyId.Messaging, PropertyId.Warning), Colour(PropertyId.Messaging, PropertyId.Error));

            // The grid cell size is clamped to at least 1 on each axis, e.g. 0.2 becomes 1, and
            // line counts are rounded, e.g. 2.6 becomes 3. Background noise is not captured, so it
            // comes from the basis.
            CanvasSkin canvasBasis = basis.Canvas;
            var canvas = new CanvasSkin(
                new GridSkin(
                    new SizeF(System.Math.Max(1f, Wide(PropertyId.Canvas, PropertyId.GridWidth)), System.Math.Max(1f, Wide(PropertyId.Canvas, PropertyId.GridHeight))),
                    (int)System.Math.Round(Wide(PropertyId.Canvas, PropertyId.GridColumns)),
                    (int)System.Math.Round(Wide(PropertyId.Canvas, PropertyId.GridRows)),
                    Colour(PropertyId.Canvas, PropertyId.GridThin),
                    Colour(PropertyId.Canvas, PropertyId.GridThick)),
                Colour(PropertyId.Canvas, PropertyId.Paper),
                Colour(PropertyId.Canvas, PropertyId.Background),
                Colour(PropertyId.Canvas, PropertyId.Edge),
                canvasBasis.BackgroundNoise);

            // Each role is passed as base, Dark, Light, Shine, and the roles go in Analysis,
            // Input, Output, Symbolic order. These positions must match Modify's parameters, not
            // the order IconColour uses.
            IconPalette palettePolicy = basis.Icons.Palette;
            IconPalette palette = palettePolicy.Modify(
                null, null, null, null, null, null,
                Colour(PropertyId.Icons, PropertyId.Analysis, PropertyId.None),
                Colour(PropertyId.Icons, PropertyId.Analysis, PropertyId.Dark),
                Colour(PropertyId.Icons, PropertyId.Analysis, PropertyId.Light),
                Colour(PropertyId.Icons, PropertyId.Analysis, PropertyId.Shine),
                Colour(PropertyId.Icons, PropertyId.Input, PropertyId.None),
                Colour(PropertyId.Icons, PropertyId.Input, PropertyId.Dark),
                Colour(PropertyId.Icons, PropertyId.Input, PropertyId.Light),
                Colour(PropertyId.Icons, PropertyId.Input, PropertyId.Shine),
                Colour(PropertyId.Icons, PropertyId.Output, PropertyId.None),
                Colour(PropertyId.Icons, PropertyId.Output, PropertyId.Dark),
                Colour(PropertyId.Icons, PropertyId.Output, PropertyId.Light),
                Colour(PropertyId.Icons, PropertyId.Output, PropertyId.Shine),
                Colour(PropertyId.Icons, PropertyId.Symbolic, PropertyId.None),
                Colour(PropertyId.Icons, PropertyId.Symbolic, PropertyId.Dark),
                Colour(PropertyId.Icons, PropertyId.Symbolic, PropertyId.Light),
                Colour(PropertyId.Icons, PropertyId.Symbolic, PropertyId.Shine));

            // A missing filter becomes empty. Each modifier is rebuilt through WithoutReferences
            // using the same value callback that supplies every other property.
            Modifier[] references = value(Id(mode, PropertyId.Icons, PropertyId.Filter)).Filter ?? new Modifier[0];
            var filter = new Modifier[references.Length];
            for (int i = 0; i < references.Length; i++)
                filter[i] = references[i].WithoutReferences(value);
            var icons = new IconsSkin(palette, filter);

            // Positional indexes rely on the order of the kind tables above. The cast gives the
            // null argument a type.
            return new Skin(shape, new Shades(shades[0], shades[1], shades[2], shades[3], shades[4], shades[5], shades[6]),
                new GripsSkin(grips[0], grips[1], grips[2]),
                new WiresSkin(colours, Colour(PropertyId.Wires, PropertyId.Glow), edges),
                messaging, canvas, (Fades)null, icons);
        }

        /// <summary>
        /// Keeps the edge's cap. An empty dash gives a solid stroke, and otherwise the edge's dash
        /// offset is kept, or 0 when it has no dash.
        /// </summary>
        private static EdgeDescription WithStroke(EdgeDescription edge, float width, float[] dash)
        {
            return dash.Length == 0 ? new EdgeDescription(width, edge.Cap) : new EdgeDescription(width, edge.Cap, dash, edge.Dash?.Offset ?? 0f);
        }

        #endregion
    }
}
