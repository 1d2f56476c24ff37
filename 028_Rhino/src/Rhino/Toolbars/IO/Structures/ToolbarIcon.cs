/*
 * Pairs up to two macros, Left and Right, with light and dark icons, and points each assigned
 * macro's Parent at this icon. Light and Dark fall back in turn to the stored value, then Left's,
 * then Right's, then a new EmptyIcon. Children lists only the macros that are set, Left before
 * Right. ReturnCopy keeps the Id and copies the macros only when recursive is set.
 */
using System;
using System.Collections.Generic;
using Rhino.Toolbars.IO.Helpers;

namespace Rhino.Toolbars.IO.Structures
{
    class ToolbarIcon : IToolbarNode
    {
        public Guid Id { get; set; }
        private IMacroIcon? InternalLight { get; set; } = null;
        private IMacroIcon? InternalDark { get; set; } = null;
        /// <summary>
        /// Example: with no stored icon and both Left and Right set, Light returns Left.Light.
        /// ToolbarMacro's getter never returns null, because it falls back to EmptyIcon, so Right
        /// is consulted only when Left is null.
        /// </summary>
        public IMacroIcon Light { get => InternalLight ?? Left?.Light ?? Right?.Light ?? new EmptyIcon(); set => InternalLight = value; }
        public IMacroIcon Dark { get => InternalDark ?? Left?.Dark ?? Right?.Dark ?? new EmptyIcon(); set => InternalDark = value; }

        public ToolbarMacro? Left
        {
            get => InternalLeft;
            // Assigning null clears the macro and leaves the old macro's Parent unchanged.
            set
            {
                InternalLeft = value;
                if(InternalLeft != null)
                {
                    InternalLeft.Parent = this;
                }
            }
        }
        public ToolbarMacro? Right
        {
            get => InternalRight;
            set
            {
                InternalRight = value;
                if (InternalRight != null)
                {
                    InternalRight.Parent = this;
                }
            }
        }

        public LocaleText Name { get; set; } = LocaleText.Default;
        public IToolbarNode Parent { get; set; } = new NonExistantNode();

        public IReadOnlyCollection<IToolbarNode> Children
        {
            get
            {
                if (Left != null && Right != null)
                {
                    return new[] { Left, Right };
                }

                if (Left != null && Right == null)
                {
                    return new[] { Left };
                }

                if (Left == null && Right != null)
                {
                    return new[] { Right };
                }

                return Array.Empty<IToolbarNode>();
            }
        }

        private ToolbarMacro? InternalLeft { get; set; }
        private ToolbarMacro? InternalRight { get; set; }

        public ToolbarIcon() : this(Guid.NewGuid())
        {

        }

        public ToolbarIcon(Guid id) : base()
        {
            Id = id;
        }

        public IToolbarNode ReturnCopy(bool recursive)
        {
            // Light and Dark are read through their getters, so the copy stores the resolved
            // fallback icon as its own even when the source had none stored.
            return new ToolbarIcon(Id)
            {
                Light = Copier.ReturnCopy(Light, recursive) ?? new EmptyIcon(),
                Dark = Copier.ReturnCopy(Dark, recursive) ?? new EmptyIcon(),

                Left = recursive ? Left?.ReturnCopy(recursive) as ToolbarMacro : null,
                Right = recursive ? Right?.ReturnCopy(recursive) as ToolbarMacro : null,
            };
        }

        public override string ToString()
        {
            return $"TIcon {Name}";
        }
    }
}
