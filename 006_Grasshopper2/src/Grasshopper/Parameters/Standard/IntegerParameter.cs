/*
 * Provides a tree-access integer parameter that can act as an index. As an index it offers four
 * out-of-range modes in its input panel and shows the active mode among its mode icons. SetEnum
 * seeds persistent data and presets from an enumeration. The Hint range, the IsIndex flag and the
 * Indexing mode are written by Store and read back by the reader constructor, with IsIndex
 * deciding whether the mode is written at all.
 */
using System;
using System.Numerics;
using Eto.Drawing;
using GrasshopperIO;
using Grasshopper.Data;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.InputPanel;
using Grasshopper.UI.Toolbar;

namespace Grasshopper.Parameters.Standard
{
    [IoId("00000000-F9E1-49E0-ABD8-2E9F2778160F")]
    public class IntegerParameter : Parameter<int>
    {
        /// <summary>
        /// These icons are loaded once and shared by every instance; they serve both the panel
        /// buttons and the mode icons.
        /// </summary>
        private static readonly IIcon _indexingNone = AbstractIcon.FromName("IndexingNone");
        private static readonly IIcon _indexingClip = AbstractIcon.FromName("IndexingClip");
        private static readonly IIcon _indexingWrap = AbstractIcon.FromName("IndexingWrap");
        private static readonly IIcon _indexingPing = AbstractIcon.FromName("IndexingPing");
        /// <summary>
        /// Stays null until Hint is assigned; while it is null, the Hint getter substitutes a
        /// default range.
        /// </summary>
        private UiInteger _hint;

        public IntegerParameter()
          : base(new Nomen("Integer", "Integer number. A signed, whole number without a fractional part with a valid range from roughly -2 billion to +2 billion.", "Params", "Numeric", 0, Rank.Vital), Grasshopper.Parameters.Access.Tree)
        {
        }

        public IntegerParameter(Nomen nomen, Access access = Grasshopper.Parameters.Access.Tree)
          : base(nomen, access)
        {
        }

        public IntegerParameter(string name, string userName, string info, Access access = Grasshopper.Parameters.Access.Tree)
          : base(name, userName, info, access)
        {
        }

        /// <summary>
        /// Only enumerations whose underlying type is int pass this check, because IsAssignableFrom
        /// does no numeric widening; an enum backed by byte or long throws. On success, persistent
        /// data is replaced by one branch at Path.Zero holding the converted values. Presets are
        /// extended by invoking Presets&lt;int&gt;.AddEnum&lt;TEnum&gt; through reflection, and the
        /// parameter is returned for chaining.
        /// </summary>
        public IntegerParameter SetEnum<TEnum>(params TEnum[] values) where TEnum : Enum
        {
            Type l = typeof(TEnum).GetEnumUnderlyingType();
            if (!typeof(int).IsAssignableFrom(l))
                throw new ArgumentException("Only enumerations assignable to 32-bit integers are allowed.");
            PersistentData = Tree<int>.Empty.Add(Path.Zero, values.Convert(e => System.Convert.ToInt32(e)));
            typeof(Presets<int>).GetMethod("AddEnum").MakeGenericMethod(typeof(TEnum)).Invoke(Presets, new object[0]);
            return this;
        }

        protected override IIcon IconInternal
        {
            get
            {
                return StandardIcons.Parameters.Integer();
            }
        }

        public UiInteger Hint
        {
            get
            {
                // While unset, each read builds a new UiInteger at zero spanning minus to plus
                // UiInteger.Maximum, so changes to the returned object are not kept; assign Hint
                // to keep a range.
                return _hint ?? new UiInteger(BigInteger.Zero, -UiInteger.Maximum, +UiInteger.Maximum);
            }
            set
            {
                _hint = value;
            }
        }

        protected override bool TryParseTypedValue(string text, out int value)
        {
            return Maths.Parse(text, out value);
        }

        /// <summary>
        /// Controls whether the Indexing section appears in the input panel and whether Indexing is
        /// persisted.
        /// </summary>
        public bool IsIndex { get; set; }

        public IndexModifier Indexing { get; set; }

        public override void AppendToInputPanel(InputPanel panel)
        {
            base.AppendToInputPanel(panel);
            AppendIndexModifierElements(panel);
        }

        private void AppendIndexModifierElements(InputPanel panel)
        {
            if (!IsIndex)
                return;
            using (panel.BeginCategory("Indexing"))
            {
                var bar = new Bar();
                // Each option acts only when it is switched on and differs from the current mode,
                // so reselecting the active option neither expires the parameter nor restarts the
                // solution. When Document is null, only the expiry happens.
                bar.AddPushOption(_indexingNone, "Indexing.Indexing.None//Out of range integers result in an error.", Indexing == IndexModifier.None, arg =>
                {
                    if (arg && Indexing != IndexModifier.None)
                    {
                        Indexing = IndexModifier.None;
                        Expire();
                        Document?.Solution.Start();
                    }
                }).OnColour = OpenColor.Lime5;
                bar.AddSpacer("Indexing", "Indexing");
                bar.AddPushOption(_indexingClip, "Indexing.Indexing.Clip//Out of range integers are pulled to the nearest valid index.", Indexing == IndexModifier.Clip, arg =>
                {
                    if (arg && Indexing != IndexModifier.Clip)
                    {
                        Indexing = IndexModifier.Clip;
                        Expire();
                        Document?.Solution.Start();
                    }
                }).OnColour = OpenColor.Lime4;
                bar.AddPushOption(_indexingWrap, "Indexing.Indexing.Wrap//Out of range integers are wrapped into the valid range.", Indexing == IndexModifier.Wrap, arg =>
                {
                    if (arg && Indexing != IndexModifier.Wrap)
                    {
                        Indexing = IndexModifier.Wrap;
                        Expire();
                        Document?.Solution.Start();
                    }
                }).OnColour = OpenColor.Lime3;
                bar.AddPushOption(_indexingPing, "Indexing.Indexing.Ping//Out of range integers are ping-ponged into the valid range.", Indexing == IndexModifier.Ping, arg =>
                {
                    if (arg && Indexing != IndexModifier.Ping)
                    {
                        Indexing = IndexModifier.Ping;
                        Expire();
                        Document?.Solution.Start();
                    }
                }).OnColour = OpenColor.Lime2;
                panel.Add(new BarControl(bar));
            }
        }

        public override ModeIcon[] ModeIcons
        {
            get
            {
                var x = base.ModeIcons;
                // Appends the indexing icon only for a mode other than None; a null or empty base
                // array becomes a one-element array.
                if (Indexing != IndexModifier.None)
                    return x.IsNullOrEmpty() ? new ModeIcon[1] { IndexingIcon } : x.Append(IndexingIcon);
                return x;
            }
        }

        private ModeIcon IndexingIcon
        {
            get
            {
                // None, and any value other than the three listed, throws, so read this only after
                // checking Indexing against None, as ModeIcons does.
                switch (Indexing)
                {
                    case IndexModifier.Clip:
                        return new ModeIcon(_indexingClip, "Index Clipping", "Out of range integers are pulled to the nearest valid index.");
                    case IndexModifier.Wrap:
                        return new ModeIcon(_indexingWrap, "Index Wrapping", "Out of range integers are wrapped into the valid range.");
                    case IndexModifier.Ping:
                        return new ModeIcon(_indexingPing, "Index Pinging", "Out of range integers are ping-ponged into the valid range.");
                    default:
                        throw new InvalidOperationException();
                }
            }
        }

        public IntegerParameter(IReader reader)
          : base(reader)
        {
            Hint = reader.Storable<UiInteger>((Name)"Hint");
            // Defaults are set before the optional keys are read, so stored data without IsIndex
            // loads as a non-index parameter with no indexing mode.
            IsIndex = false;
            Indexing = IndexModifier.None;
            if (!reader.HasItem((Name)"IsIndex"))
                return;
            IsIndex = reader.Boolean((Name)"IsIndex");
            Indexing = (IndexModifier)reader.Integer32((Name)"Indexing");
        }

        public override void Store(IWriter writer)
        {
            // Hint is read through its getter, which supplies the default range when none was
            // assigned, so that default is what gets written.
            if (Hint != null)
                writer.Storable((Name)"Hint", Hint);
            // Both keys are written only for index parameters, so an Indexing mode set while
            // IsIndex is false is not saved and reloads as None.
            if (IsIndex)
            {
                writer.Boolean((Name)"IsIndex", true);
                writer.Integer32((Name)"Indexing", (int)Indexing);
            }
            base.Store(writer);
        }
    }
}
