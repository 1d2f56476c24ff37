using Eto.Drawing;
using System;

using Grasshopper.UI.Icon;

namespace Grasshopper.Framework
{
    /// <summary>
    /// The arithmethic operator item can be used to depict an arithmethic operator, as defined in a
    /// corresponding <see cref="Arithmetic.Operation"/> value. It features a section for
    /// metadata (like an icon and name) combined with its signatures.
    /// </summary>
    internal sealed class PluginStoreArithmeticOperatorItem : PluginStoreStandardItem
    {
        /// <summary>
        /// Kept so the copy constructor can carry the operator into an isolated copy.
        /// </summary>
        private readonly Arithmetic.Operation _op;
        public PluginStoreArithmeticOperatorItem(Arithmetic.Operation op) : base(OpToIcon(op), op.ToString(), string.Empty)
        {
            _op = op;

            // One child row per signature, each with an empty value and no icon.
            foreach (var signature in Arithmetic.Details.OperatorSignatures(op))
            {
                Children.Add(new PluginStoreKeyValueItem(null, signature, string.Empty, false));
            }

            // The button carries the operator as its data, so a click handler can tell which
            // operation was pressed.
            CreateButtons(new PluginStoreButton("Operation", $"{Arithmetic.Details.Count(_op)} Operators", OpenColor.Yellow6, op, 100));
        }
        private PluginStoreArithmeticOperatorItem(PluginStoreArithmeticOperatorItem source) : base(source)
        {
            _op = source._op;
        }

        /// <summary>
        /// Operations other than the four listed get no icon and yield null.
        /// </summary>
        private static IIcon OpToIcon(Arithmetic.Operation op)
        {
            switch (op)
            {
                case Arithmetic.Operation.Add: return AbstractIcon.FromName("Addition");
                case Arithmetic.Operation.Sub: return AbstractIcon.FromName("Subtraction");
                case Arithmetic.Operation.Mul: return AbstractIcon.FromName("Multiplication");
                case Arithmetic.Operation.Div: return AbstractIcon.FromName("Division");
            }

            return null;
        }

        /// <summary>
        /// Isolation goes through the private copy constructor so the operator field is carried
        /// over.
        /// </summary>
        public override PluginStoreAbstractItem AsIsolated() => new PluginStoreArithmeticOperatorItem(this);
    }
}
