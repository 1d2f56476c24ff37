/*
 * Describes a macro: a script with light and dark icons and localized name, button, menu, help and
 * tooltip texts. Each value sits in a nullable backing property. Its public getter substitutes a
 * default when the value is unset: EmptyIcon for icons, an empty string for the script and
 * LocaleText.Empty for texts. A macro is a leaf with a fixed, empty, read-only child list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Rhino.Toolbars.IO.Helpers;
using Rhino.Toolbars.IO.Structures;

namespace Rhino.Toolbars.IO
{
    internal class ToolbarMacro : IToolbarNode
    {
        public Guid Id { get; }

        public ToolbarMacro() : this (Guid.NewGuid())
        {

        }

        public ToolbarMacro(Guid id)
        {
            Id = id;
            Children = new ReadOnlyCollection<IToolbarNode>(new List<IToolbarNode>());
        }

        public IReadOnlyCollection<IToolbarNode> Children { get; }
        public IToolbarNode Parent { get; set; } = new NonExistantNode();

        #region Nullable Fields
        private IMacroIcon? InternalLight { get; set; } = null;
        private IMacroIcon? InternalDark { get; set; } = null;
        private string? InternalScript { get; set; } = null;
        private LocaleText? InternalName { get; set; } = null;
        private LocaleText? InternalButtonText { get; set; } = null;
        private LocaleText? InternalMenuText { get; set; } = null;
        private LocaleText? InternalHelpText { get; set; } = null;
        private LocaleText? InternalTooltipText { get; set; } = null;


        public IMacroIcon Light { get => InternalLight ?? new EmptyIcon(); set => InternalLight = value; }
        public IMacroIcon Dark { get => InternalDark ?? new EmptyIcon(); set => InternalDark = value; }
        public string Script { get => InternalScript ?? string.Empty; set => InternalScript = value; }
        public LocaleText Name { get => InternalName ?? LocaleText.Empty; set => InternalName = value; }
        public LocaleText ButtonText { get => InternalButtonText ?? LocaleText.Empty; set => InternalButtonText = value; }
        public LocaleText MenuText { get => InternalMenuText ?? LocaleText.Empty; set => InternalMenuText = value; }
        public LocaleText HelpText { get => InternalHelpText ?? LocaleText.Empty; set => InternalHelpText = value; }
        public LocaleText TooltipText { get => InternalTooltipText ?? LocaleText.Empty; set => InternalTooltipText = value; }
        #endregion


        /// <summary>
        /// Unlike the other nodes, the copy gets a new Id from the parameterless constructor, and
        /// its Parent starts as the placeholder. Values are read through the getters, so unset
        /// fields in the source become explicit empty values in the copy. The recursive flag
        /// reaches only the icon copies.
        /// </summary>
        public IToolbarNode ReturnCopy(bool recursive)
        {
            return new ToolbarMacro()
            {
                Light = Copier.ReturnCopy(Light, recursive) ?? new EmptyIcon(),
                Dark = Copier.ReturnCopy(Dark, recursive) ?? new EmptyIcon(),
                Script = Script,
                Name = Name.ReturnCopy(),
                ButtonText = ButtonText.ReturnCopy(),
                MenuText = MenuText.ReturnCopy(),
                HelpText = HelpText.ReturnCopy(),
                TooltipText = TooltipText.ReturnCopy(),
            };
        }

        public override string ToString()
        {
            return $"Macro {Name}";
        }
    }
}
