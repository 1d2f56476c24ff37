/*
 * Builds the display name of a generic tree-access parameter from a template. An [index]
 * placeholder in its fallback name is filled with the user's name or, if none is set, with its
 * DisplayIndex.
 */
using System;
using GrasshopperIO;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

namespace DataComponents.Tree
{
    [IoId("00000000-D914-441D-AC8F-33CDFE3EB8AF")]
    public sealed class EntwineInput : GenericParameter
    {
        public EntwineInput() : base(new Nomen(string.Empty, string.Empty), Grasshopper2.Parameters.Access.Tree)
        {
            // triggers the auto naming logic
            this.UserName = string.Empty;
        }
        public EntwineInput(GrasshopperIO.IReader reader) : base(reader)
        { }

        /// <summary>
        /// Number substituted for [index] when no user name is set; it is only stored here, not
        /// computed.
        /// </summary>
        public int DisplayIndex { get; set; }

        public override string DisplayName
        {
            get
            {
                // With no fallback name there is no template, so the user name is shown as is,
                // even if empty.
                if (string.IsNullOrWhiteSpace(this.FallbackName))
                {
                    return this.UserName;
                }

                string name = this.DisplayIndex.ToString();
                if (!string.IsNullOrWhiteSpace(this.UserName))
                {
                    name = this.UserName;

                }
                // For a fallback name of "Input [index]" with DisplayIndex 2 and no user name, the
                // result is "Input 2".
                return this.FallbackName.Replace("[index]", name);
            }
        }
    }
}
