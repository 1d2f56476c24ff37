using System;
using System.Collections.Generic;
using Grasshopper.Interop;
using Grasshopper.Doc;
using Grasshopper.Data;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.InputPanel;

using GrasshopperIO;

namespace Grasshopper.Parameters.Standard
{
    /// <summary>
    /// Holds a Grasshopper data stack of guids.
    /// Connections are not real data objects, they are merely topological
    /// specifications of which components are connected together.
    /// </summary>
    [IoId("00000000-804f-4b0a-8345-521c4aeb008f")]
    public class ConnectionParameter : Parameter<Guid>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionParameter"/> class.
        /// </summary>
        public ConnectionParameter()
          : base(new Nomen("Connection", "Wire connection. A topological connection between two parameters. A connection is strictly used to specify relationships between Grasshopper objects, it does not ferry any actual data.", "Params", "Data", 0, Rank.Hidden), Access.Tree)
        {
        }        
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionParameter"/> class.
        /// </summary>
        public ConnectionParameter(Nomen nomen, Access access = Access.Tree)
            : base(nomen, access)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionParameter"/> class.
        /// </summary>
        public ConnectionParameter(string name, string userName, string info, Access access = Access.Tree)
            : base(name, userName, info, access)
        {
        }

        /// <summary>
        /// A connection parameter is usually a result of a relationship collector.
        /// </summary>
        public bool DoCollect
        {
            get; set;
        }

        /// <summary>
        /// Serialization constructor.
        /// </summary>
        public ConnectionParameter(IReader reader)
            : base(reader)
        {
            // Files written without this key load with DoCollect false. The key must stay the same
            // as the one written in Store.
            if (reader.HasItem(nameof(DoCollect)))
            {
                DoCollect = reader.Boolean(nameof(DoCollect));
            }
            else
            {
                DoCollect = false;
            }
        }

        /// <summary>
        /// Store the state of this parameter.
        /// </summary>
        public override void Store(IWriter writer)
        {
            base.Store(writer);
            // The key comes from nameof, so renaming the property changes the stored key, and
            // older files would then read false.
            writer.Boolean(nameof(DoCollect), DoCollect);
        }

        /// <summary>
        /// Override to support local connections.
        /// </summary>
        /// <param name="solution">Current solution object.</param>
        /// <param name="stack">Call stack.</param>
        /// <param name="inputs">Guids of input objects to collect.</param>
        /// <returns>Data.</returns>
        protected override SolutionData CollectFromSources(Solution solution, CallStack stack, Guid[] inputs)
        {
            // With DoCollect off nothing is pulled from the sources, and the collected result is
            // empty.
            if (DoCollect) return base.CollectFromSources(solution, stack, inputs);
            return SolutionData.Empty(solution.Id);
        }

        /// <summary>
        /// Override to provide connection processing.
        /// </summary>
        /// <param name="solution">Solution that's executing.</param>
        /// <param name="intermediateResult">Result from CollectData.</param>
        /// <returns>A ProcessData object describing the result.</returns>
        protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
        {
            // The output comes from wiring, not from source data. It holds the ids of inputs still
            // found in the document, in Inputs.Forwards order. Ids that are not found are dropped,
            // and without a document the list is empty.
            var list = new List<Guid>(Inputs.Count);
            var doc = solution.Document;
            if (doc != null)
            {
                foreach (var id in Inputs.Forwards)
                {
                    var obj = doc.Objects.Find(id);
                    if (obj != null)
                    {
                        list.Add(id);
                    }
                }
            }

            var tree = Tree<Guid>.Empty;
            // All ids go into the single branch at Path.Zero, even when the list is empty.
            tree = tree.Add(Grasshopper.Data.Path.Zero, list);
            return SolutionData.FromData(solution.Id, TimeSpan.Zero, tree);
        }

        /// <summary>
        /// Gets the icon for this document object.
        /// </summary>
        protected override IIcon IconInternal => StandardIcons.Parameters.Connection();

        /// <summary>
        /// Insert input controls into the control panel.
        /// </summary>
        /// <param name="panel">Parent menu to modify.</param>
        public override void AppendToInputPanel(InputPanel panel)
        {
            // Only the user name input is offered.
            AppendUserNameInput(panel);
        }
    }
}
