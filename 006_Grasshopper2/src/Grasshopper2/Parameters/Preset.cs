using System;
using Eto.Drawing;

namespace Grasshopper2.Parameters
{
    /// <summary>
    /// Represents a preset value for a user interface component,
    /// with a unique name and an associated data value.
    /// </summary>
    public sealed class Preset<T> : IPreset
    {
        /// <summary>
        /// A name of the form "category::name" with exactly one separator is split; the category is
        /// trimmed but the name part is kept as given. Any other use of "::" leaves the whole text
        /// as the name with no category.
        /// </summary>
        public Preset(string name, T value)
        {
            if (string.IsNullOrWhiteSpace(name)) { throw new ArgumentException("Preset name must contain at least one non-whitespace character."); }
            if (name.Contains("::"))
            {
                string[] a = name.Split(new[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
                if (a.Length == 2)
                {
                    Category = a[0].Trim();
                    name = a[1];
                    // Rejects inputs like "Colours::  " whose name part is blank after splitting.
                    if (string.IsNullOrWhiteSpace(name)) { throw new ArgumentException("Preset name must contain at least one non-whitespace character."); }
                }
            }
            Name = name;
            Value = value;
        }
        public Preset(string name, string info, T value) : this(name, value) { Info = info; }
        public Preset(string name, string info, global::Eto.Drawing.Color? colour, T value) : this(name, value)
        {
            Info = info;
            Tint = colour;
        }

        /// <summary>Gets the unique name of the preset value, which gauranteed to have at least one non-whitespace character.</summary>
        public string Name { get; }

        /// <summary>Gets the category of the preset value, which may or may not be specified via the <see cref="Name"/> parameter.</summary>
        public string Category { get; }

        /// <summary>Gets additional information about the preset value.</summary>
        public string Info { get; }

        /// <summary>Gets a custom colour to apply to the item, or null.</summary>
        public Color? Tint { get; }

        /// <summary>Gets the preset value itself.</summary>
        public T Value { get; }
        object IPreset.Value => Value;
    }
}
