/*
 * Packs a run of linked components and floating parameters into a private inert document and shows
 * them on the canvas as one component. The constructor writes the given objects to a storage node
 * and adds the objects read back from it, each tagged with a ChainIndex. It then builds proxy
 * inputs from the leading object's inputs and proxy outputs from the trailing object's outputs.
 * ComputeInternal copies outer pins and input trees into the inner document, solves it
 * synchronously and returns the trailing object's trees as this chain's outputs. Inner global
 * lookups go to the outer document, and Break Chain moves the links and their connections back out
 * as one undo step.
 */
using System;
using GrasshopperIO;
using Eto.Drawing;
using System.Linq;
using Grasshopper2.Doc;
using Grasshopper2.UI;
using Grasshopper2.Eto;
using Grasshopper2.Eto.Drawing;
using System.Text;
using Grasshopper2.Undo;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.SpecialObjects;
using System.Runtime.InteropServices;
using Grasshopper2.UI.Icon;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.UI.Tooltip;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.InputPanel;
using System.Diagnostics;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo.Actions;
using Grasshopper2.Parameters.Special;

namespace Grasshopper2.Components.Standard
{
	[IoId("00000000-3baF-4E2D-8F59-4BE3e23087bf")]
	[Author("ObleDor")]
	public sealed class Chain : Component, IDocumentParent, IPinCushion
	{
		//NOTA BENE: Chains are not components, however they do look similar,
		//which is why they are defined as such. They are in fact more like
		//insanely complicated dialogs, which is why for example, they
		//declare no inputs or output parameters of their own.

		//NOTA BENE: The chain contains an entire Grasshopper document inside it. Although this is not
		//an efficient thing to do, there are not alternatives at this time as we really need any
		//and all components to be mixed in with each-other.
		private readonly Document _doc = Document.NewInertDocument();
		/// <summary>
		/// Instance id of the inner object whose inputs this chain mirrors; LeadingObject looks it
		/// up again on every access rather than holding a reference.
		/// </summary>
		private readonly Guid _leadingId;
		private readonly Guid _trailingId;
		/// <summary>
		/// Ids of inner objects that resolved a global through ResolveGlobal. ComputeInternal
		/// drains and expires them before each inner solve, so each such caller fetches the global
		/// again.
		/// </summary>
		private readonly ConcurrentBag<Guid> _globalCallers = new ConcurrentBag<Guid>();
		private Guid[] _pinCache = null;

		public Chain() : base(new Nomen("Chain", "A linear chain of components.", "Params", "Util", 0, Rank.Hidden))
		{
		}
		/// <summary>
		/// The objects added to the inner document are the ones read back from the node, not the
		/// array passed in. ChainIndex counts in read order from zero, so three objects get 0, 1
		/// and 2. leadingId and trailingId must match ids of objects read back, or LeadingObject
		/// and TrailingObject will not find them.
		/// </summary>
		public Chain(Guid leadingId, Guid trailingId, params IDocumentObject[] objects) : base(new Nomen("Chain", "A linear chain of components which only connect to their immediate neighbours."))
		{
			GrasshopperIO.DataBase.Node node = GrasshopperIO.DataBase.Node.Create();
			ObjectList.Store(node, objects);
			this._leadingId = leadingId;
			this._trailingId = trailingId;
			int index = 0;
			foreach (IDocumentObject obj in ObjectList.ReadPureObjectList(node))
			{
				obj.CustomValues.Set("ChainIndex", index++);
				this._doc.Objects.Add(obj);
			}

			//After the objects are in place, the inputs and outputs can be added based on the leading and trailing objects.
			this.AddInputs();
			this.AddOutputs();
		}
		/// <summary>
		/// Deserializes an instance with that reader.
		/// </summary>
		/// <param name="reader">The reader to read with.</param>
		public Chain(IReader reader) : base(reader)
		{
			// Unlike the other constructor, this one assigns no ChainIndex values and adds no
			// parameters itself.
			this._leadingId = reader.Guid128("LeadingObject");
			this._trailingId = reader.Guid128("TrailingObject");
			foreach (IDocumentObject obj in ObjectList.ReadPureObjectList(reader.FindReader("Chain")))
			{
				this._doc.Objects.Add(obj);
			}
		}
		/// <summary>
		/// Keys match those read by the reader constructor: both ids, then the inner object list
		/// under "Chain".
		/// </summary>
		public override void Store(IWriter writer)
		{
			base.Store(writer);
			writer.Guid128("LeadingObject", this._leadingId);
			writer.Guid128("TrailingObject", this._trailingId);
			this._doc.Objects.Store(writer.CreateWriter("Chain"));
		}

		//===========================================================================================================================
		//STATIC GRAPH PROCESSING METHODS
		//===========================================================================================================================
		public static IDocumentObject[] OrderChainLinks(IDocumentObject[] objects)
		{
			// Fewer than two objects, or a null array, gives null rather than an empty array.
			if (objects == null || objects.Length < 2)
				return null;

			LinkedList<IDocumentObject> result = new LinkedList<IDocumentObject>();
			result.AddFirst(objects[0]);
			objects.Convert(o => new Family(o));
			return result.ToArrayUnsafe();
		}
		protected override IAttributes CreateAttributes() => new ChainAttributes(this);
		/// <summary>
		/// Components always qualify. Parameters qualify unless they are pins or their attributes'
		/// direct base type is a UserInputAttributes&lt;&gt; instance; an attributes class deriving
		/// from it more than one level down is not caught. Every other object, such as a group, is
		/// rejected.
		/// </summary>
		public static bool IsChainObject(IDocumentObject obj)
		{
			if (obj is Component)
				return true;
			if (obj is IParameter)
			{
				if (obj is IPin)
					return false;

				Type bt = obj.Attributes.GetType().BaseType;
				if (bt.IsGenericType && bt.GetGenericTypeDefinition() == typeof(UserInputAttributes<>))
					return false;

				return true;
			}
			return false;
		}
		/// <summary>
		/// Checks run in a fixed order and the first failure sets the message and returns false;
		/// message is null only when every check passes.
		/// </summary>
		public static bool ValidateChain(IDocumentObject[] chain, out IDocumentObject first, out IDocumentObject last, out string message)
		{
			first = null;
			last = null;

			if (chain.IsNullOrEmpty())
			{
				message = "Chain may not be empty.";
				return false;
			}
			if (!ValidateNulls(chain))
			{
				message = "Chain may not contain null objects.";
				return false;
			}
			if (!ValidateCount(chain))
			{
				message = "Chain must contain at least two linking objects.";
				return false;
			}
			if (!ValidateTypes(chain))
			{
				message = "Only components and free floating parameters may become part of a chain.";
				return false;
			}

			// The id set lets the pin and linearity checks test membership in the chain without
			// rescanning the array.
			HashSet<Guid> hashSet = chain.ToInstanceIdSet();
			if (!ValidatePins(chain, hashSet))
			{
				message = "Pins may only connect to other objects within the chain.";
				return false;
			}

			if (!ValidateLinearity(chain, hashSet))
			{
				message = "Each object in the chain must have connections to its immediate neighbours and nothing else.";
				return false;
			}

			message = null;
			return true;
		}

		/// <summary>
		/// Besides null entries, this rejects any object without a document and any object in a
		/// different document from chain[0].
		/// </summary>
		private static bool ValidateNulls(IDocumentObject[] chain)
		{
			if (chain.IsNullOrEmpty())
				return false;
			for (int i = 0; i < chain.Length; i++)
			{
				if (chain[i] == null)
					return false;
				if (chain[i].Document == null)
					return false;
				if (chain[0].Document != chain[i].Document)
					return false;
			}
			return true;
		}
		/// <summary>
		/// Counts only chain-capable objects, so [component, group, component] passes here with
		/// two, and is then rejected by ValidateTypes because of the group.
		/// </summary>
		private static bool ValidateCount(IDocumentObject[] chain)
		{
			int active = 0;
			for (int i = 0; i < chain.Length; i++)
			{
				if (IsChainObject(chain[i]))
					active++;
			}
			return active >= 2;
		}
		private static bool ValidateTypes(IDocumentObject[] chain)
		{
			for (int i = 0; i < chain.Length; i++)
			{
				if (!IsChainObject(chain[i]))
					return false;
			}
			return true;
		}
		/// <summary>
		/// Only objects that are both pins and parameters are inspected; every id in their input
		/// and output connection lists must belong to the chain.
		/// </summary>
		private static bool ValidatePins(IDocumentObject[] chain, HashSet<Guid> hashSet)
		{
			for (int i = 0; i < chain.Length; i++)
			{
				if (chain[i] is IPin)
				{
					if (chain[i] is IParameter par)
					{
						foreach (Guid source in par.Inputs.Forwards)
						{
							if (!hashSet.Contains(source))
								return false;
						}
						foreach (Guid source in par.Outputs.Forwards)
						{
							if (!hashSet.Contains(source))
								return false;
						}
					}
				}
			}
			return true;
		}
		private static bool ValidateLinearity(IDocumentObject[] chain, HashSet<Guid> hashSet)
		{
			Connectivity connectivity = new Connectivity(chain);
			connectivity.SortCausally(connectivity.AllNodes.ToArray());
			int[] inDegree = ArrayEx.Create<int>(-1, chain.Length);
			int[] outDegree = ArrayEx.Create<int>(-1, chain.Length);

			for (int i = 0; i < chain.Length; i++)
			{
			}

			return false;
		}
		//===========================================================================================================================
		//INSTANCE PROCESSING METHODS
		//===========================================================================================================================
		protected override void AddInputs(InputAdder inputs)
		{
			//Not used.
		}
		protected override void AddOutputs(OutputAdder outputs)
		{
			//Not used.
		}


		/// <summary>
		/// Chain input i mirrors leading input i, the index order that MigrateConnections and
		/// ComputeInternal rely on. A lone parameter as the leading object yields one input, namely
		/// itself. A null from TryEmit also fails the AbstractParameter test and throws.
		/// </summary>
		private void AddInputs()
		{
			IDocumentObject lead = this.LeadingObject;
			IParameter[] inputs = ObjectInputs(lead);
			foreach (IParameter input in inputs)
			{
				Guid id = IO.GetIoId(input.GetType(), false);
				IParameter con = ObjectProxies.TryEmit<IParameter>(id);
				AbstractParameter.SiphonProperties(input, con, StateAspects.All);
				// Properties first move onto the new outer parameter, then the inner parameter's
				// revertable aspects are reset, so those settings sit on the outer parameter
				// instead of on both.
				AbstractParameter.RevertProperties(input, StateAspects.Revertable);
				if (con is AbstractParameter par)
					par.OverrideAccess(Access.Tree, false);
				else
					throw new MessageException("Chaining Failure", "A component with input parameters which do not derive from AbstractParameter cannot be chained.");

				this.Parameters.AddInput(con, null);
			}
		}
		/// <summary>
		/// Same steps as AddInputs, applied to the trailing object's outputs, so chain output i
		/// mirrors trailing output i.
		/// </summary>
		private void AddOutputs()
		{
			IDocumentObject trail = this.TrailingObject;
			IParameter[] outputs = ObjectOutputs(trail);
			foreach (IParameter output in outputs)
			{
				Guid id = IO.GetIoId(output.GetType(), false);
				IParameter con = ObjectProxies.TryEmit<IParameter>(id);
				AbstractParameter.SiphonProperties(output, con, StateAspects.All);
				AbstractParameter.RevertProperties(output, StateAspects.Revertable);
				if (con is AbstractParameter par)
					par.OverrideAccess(Access.Tree, false);
				else
					throw new MessageException("Chaining Failure", "A component with output parameters which do not derive from AbstractParameter cannot be chained.");

				this.Parameters.AddOutput(con, null);
			}
		}
		/// <summary>
		/// Migrates the connections of the leading and trailing objects onto this chain's inputs and outputs. The count and types of
		/// inputs and outputs must match up exactly or this will fail.
		/// </summary>
		/// <param name="leading">A document object with the same number <b>and</b> individually compatible types of
		/// inputs as the first object in the internal document.</param>
		/// <param name="trailing">A document object with the same number <b>and</b> individually compatible types of
		/// outputs as the last object in the internal document.</param>
		public void MigrateConnections(IDocumentObject leading, IDocumentObject trailing, ActionList actions)
		{
			IParameter[] leadingInput = ObjectInputs(leading);
			if (leadingInput.Length != this.Parameters.InputCount)
				throw new MessageException("Chain Failure", "The provided leading object must have the correct number of inputs.");
			IParameter[] trailingOutput = ObjectOutputs(trailing);
			if (trailingOutput.Length != this.Parameters.OutputCount)
				throw new MessageException("Chain Failure", "The provided trailing object must have the correct number of outputs.");

			for (int i = 0; i < leadingInput.Length; i++)
				Connections.MigrateAllInputs(leadingInput[i], this.Parameters.Input(i), actions);
			for (int i = 0; i < trailingOutput.Length; i++)
				Connections.MigrateAllOutputs(trailingOutput[i], this.Parameters.Output(i), actions);
		}
		/// <summary>
		/// Moves connections from the chain's parameters back onto the given objects, pairing them
		/// by index; Break Chain uses this.
		/// </summary>
		private void UnmigrateConnections(IDocumentObject leading, IDocumentObject trailing, ActionList actions)
		{
			IParameter[] leadingInput = ObjectInputs(leading);
			if (leadingInput.Length != this.Parameters.InputCount)
				throw new MessageException("Chain Failure", "The provided leading object must have the correct number of inputs.");
			IParameter[] trailingOutput = ObjectOutputs(trailing);
			if (trailingOutput.Length != this.Parameters.OutputCount)
				throw new MessageException("Chain Failure", "The provided trailing object must have the correct number of outputs.");

			for (int i = 0; i < leadingInput.Length; i++)
				Connections.MigrateAllInputs(this.Parameters.Input(i), leadingInput[i], actions);
			for (int i = 0; i < trailingOutput.Length; i++)
				Connections.MigrateAllOutputs(this.Parameters.Output(i), trailingOutput[i], actions);
		}



		internal Document InnerDocument => this._doc;
		private IDocumentObject LeadingObject => this._doc.Objects.Find(this._leadingId);
		private IDocumentObject TrailingObject => this._doc.Objects.Find(this._trailingId);
		/// <summary>
		/// Linear scan by ChainIndex; objects without that value read -1 and never match a
		/// non-negative index. Gives null when nothing matches.
		/// </summary>
		internal IDocumentObject ObjectFromIndex(int index)
		{
			foreach (IDocumentObject obj in this._doc.Objects.Forwards)
			{
				if (obj.CustomValues.Get("ChainIndex", -1) == index)
					return obj;
			}
			return null;
		}

		/// <summary>
		/// An object that is neither a parameter nor a component yields an empty array, so the
		/// chain gets no inputs and MigrateConnections expects zero.
		/// </summary>
		private static IParameter[] ObjectInputs(IDocumentObject obj)
		{
			if (obj is IParameter par)
				return new IParameter[] { par };
			if (obj is Component com)
				return com.Parameters.Inputs.ToArrayUnsafe();

			return new IParameter[0];
		}
		private static IParameter[] ObjectOutputs(IDocumentObject obj)
		{
			if (obj is IParameter par)
				return new IParameter[] { par };
			if (obj is Component com)
				return com.Parameters.Outputs.ToArrayUnsafe();

			return new IParameter[0];
		}

		/// <summary>
		/// Union of pin type ids reported by inner active chain objects that are pin cushions,
		/// built on first read and kept in _pinCache. Reading the field into a local means each
		/// caller returns one complete array even if two threads build it at once.
		/// </summary>
		IEnumerable<Guid> IPinCushion.SupportedPins
		{
			get
			{
				Guid[] cache = this._pinCache;
				if (cache == null)
				{
					HashSet<Guid> pinTypes = new HashSet<Guid>();
					foreach (IDocumentObject obj in this._doc.Objects.ActiveObjects)
					{
						if (IsChainObject(obj))
						{
							if (obj is IPinCushion cushion)
							{
								foreach (Guid pinId in cushion.SupportedPins)
									pinTypes.Add(pinId);
							}
						}
					}
					cache = pinTypes.ToArrayUnsafe();
					this._pinCache = cache;
				}
				return cache;
			}
		}
		public IEnumerable<IDocumentObject> Links => this._doc.Objects.Forwards;
		/// <summary>
		/// Drops the base "Meta Mixing Recipe" category and adds the Chaining category, placed
		/// below State.
		/// </summary>
		public override void AppendToInputPanel(InputPanel panel)
		{
			base.AppendToInputPanel(panel);
			panel.RemoveCategory("Meta Mixing Recipe");
			this.AppendChainBreaking(panel);
		}
		private void AppendChainBreaking(InputPanel panel)
		{
			using (panel.BeginCategory("Chaining"))
			{
				Bar bar = panel.AddBar(false);
				bar.ElementHeight = 48;
				// Does nothing unless the chain sits in a document. The inner objects are written
				// to a node, read back, stripped of ChainIndex and added to the outer document.
				// idMap records how their inner ids map to ids in the outer document. Both end ids
				// must be keys of idMap, or its indexer throws KeyNotFoundException.
				bar.AddPushButton(AbstractIcon.FromName("BreakChain"), new Nomen("Break Chain", "Break this chain into loose components again."), () =>
				{
					Document doc = this.Document;
					if (doc == null)
						return;

					GrasshopperIO.DataBase.Node node = GrasshopperIO.DataBase.Node.Create();
					this._doc.Objects.Store(node);
					Dictionary<Guid, Guid> idMap = new Dictionary<Guid, Guid>();
					ActionList actions = new ActionList();
					foreach (IDocumentObject obj in ObjectList.ReadPureObjectList(node))
					{
						obj.CustomValues.Delete("ChainIndex");
						doc.Objects.Add(obj, idMap);
						actions.Add(new CreateObjectAction(obj));
					}
					doc.Objects.ApplyIdMap(idMap);

					IDocumentObject leading = doc.Objects.Find(idMap[this._leadingId]);
					IDocumentObject trailing = doc.Objects.Find(idMap[this._trailingId]);
					// Connections are moved back while the chain still exists and its parameters
					// still carry them; deleting the chain comes afterwards.
					this.UnmigrateConnections(leading, trailing, actions);

					actions.Add(new DeleteObjectAction(this));
					doc.Objects.Remove(this);
					// Creations, reconnections and the deletion are recorded as a single Break
					// Chain undo step before the outer document is solved again.
					doc.Undo.Do(new VerbNoun("Break", "Chain"), actions);
					doc.Solution.Start(SolutionMode.Regular);
				});
			}
			panel.MoveCategoryBelow("Chaining", "State");
		}



		/// <summary>
		/// The inner document reaches this chain through its Parent, which ComputeInternal sets
		/// before solving.
		/// </summary>
		IDocumentObject IDocumentParent.ParentObject => this;



		/// <summary>
		/// Outer pins go in first, then input data, then the inner solve, then output collection.
		/// Duration is measured from after the pin transfer.
		/// </summary>
		protected override SolutionData ComputeInternal(Solution solution, CallStack stack)
		{
			TransferPins(solution);

			_ = new SharedData(solution, stack, this);
			Stopwatch sw = Stopwatch.StartNew();

			//To evaluate a chain is to pass the data on the inputs to the objects mapped to the inputs, solve the internal document, and output the results of the last
			ITree[] inputTrees = new ITree[this.Parameters.InputCount];
			IDocumentObject lead = this.LeadingObject;
			// Expiring the lead forces the inner solve to recompute from the newly injected
			// inputs.
			lead.Expire();

			//We need to expire all callers of global parameters to make sure they get their inputs correctly.
			while (this._globalCallers.TryTake(out Guid iid))
				this._doc.Objects.Find(iid)?.Expire();

			//Pass the data to the inputs.
			IParameter[] inputPars = ObjectInputs(lead);
			// Each input tree becomes a completed state with zero duration, forced onto the
			// matching leading input. This assumes the lead still has at least InputCount inputs
			// and that each is an ActiveObject, or the cast throws.
			for (int i = 0; i < this.Parameters.InputCount; i++)
			{
				inputTrees[i] = this.Parameters.Input(i).State.Data.Tree();
				SolutionData inputData = SolutionData.FromData(solution.Id, TimeSpan.Zero, inputTrees[i]);
				ObjectSolutionState inputState = ObjectSolutionState.Initial.Complete(inputData);
				ActiveObject.OverrideState((ActiveObject)inputPars[i], inputState);
			}
			// Parent must be set before the solve so that inner ResolveGlobal calls can reach this
			// chain.
			this._doc.Parent = this;
			// Blocks until the inner solution ends; if it was cancelled,
			// OperationCanceledException propagates out of this method.
			this._doc.Solution.StartWait(solution.Source, SolutionMode.Regular).Token.ThrowIfCancellationRequested();

			IParameter[] outputPars = ObjectOutputs(this.TrailingObject);
			SolutionData outputData = SolutionData.Empty(solution.Id);
			// Trailing output i fills chain output i, keyed by the outer parameter's InstanceId.
			for (int i = 0; i < this.Parameters.OutputCount; i++)
			{
				ITree tree = outputPars[i].State.Data.Tree();
				outputData.SetTree(this.Parameters.Output(i).InstanceId, tree);
			}

			solution.Token.ThrowIfCancellationRequested();
			outputData.Duration = sw.Elapsed;
			return outputData;
		}
		/// <summary>
		/// Under a lock on the inner document, every inner global pin is removed and then replaced
		/// by a proxy for each pin above or below this chain. Each proxy shares the outer pin's
		/// persistent data. Pin types for which TryEmit returns null are skipped.
		/// </summary>
		private void TransferPins(Solution solution)
		{
			lock (this._doc)
			{
				//Remove all existing pins from the objects as they will need to be updated for this round.
				foreach (IPin pin in this._doc.Objects.Pins)
					this._doc.Objects.RemoveGlobalPin(pin.PinTypeId);
				solution.Token.ThrowIfCancellationRequested();
				foreach (IPin par in this.Pins.AboveAndBelow)
				{
					//We are careful to do this for both directions!
					IParameter proxy = ObjectProxies.TryEmit<IParameter>(par.PinTypeId);
					if (proxy != null)
					{
						proxy.PersistentDataWeak = ((IParameter)par).PersistentDataWeak;
						this._doc.Objects.AddGlobalPin((IPin)proxy);
					}
				}
			}
		}
		protected override void Process(IDataAccess access)
		{
		}


		/// <summary>
		/// Resolves against the outer document's globals with this chain as caller and an empty
		/// call stack. On success it records the inner caller for expiry on the next compute; with
		/// no outer document, or no match, it returns null.
		/// </summary>
		ITree IDocumentParent.ResolveGlobal(string search, IDocumentObject caller, Solution solution)
		{
			Document doc = this.Document;
			if (doc != null)
			{
				ITree tree = doc.Globals.Resolve(search, this, solution, CallStack.Empty);
				if (tree != null)
				{
					this._globalCallers.Add(caller.InstanceId);
					return tree;
				}
			}
			return null;
		}

		/// <summary>
		/// Holds one object's instance id together with the ids of its EntireFamily.
		/// </summary>
		private readonly struct Family
		{
			public readonly Guid Top;
			public readonly HashSet<Guid> Sub;
			public Family(IDocumentObject obj)
			{
				this.Top = obj.InstanceId;
				this.Sub = new HashSet<Guid>();
				foreach (IDocumentObject subObj in obj.EntireFamily)
					this.Sub.Add(subObj.InstanceId);
			}
		}
	}
	/// <summary>
	/// Draws one icon per visible link, in a row inside the central box, with thin separators
	/// between them and a tooltip for each icon.
	/// </summary>
	public sealed class ChainAttributes : Grasshopper2.Doc.Attributes.ComponentAttributes
	{
		private IIcon[] _icons;
		private RectangleF[] _boxes;

		public ChainAttributes(Chain chain) : base(chain)
		{
		}
		/// <summary>
		/// Built once on first layout. Groups and pins whose PinningTarget is set are left out, and
		/// one box slot is made for each icon kept.
		/// </summary>
		private void EnsureIcons()
		{
			if (this._icons == null)
			{
				Chain chain = (Chain)this.Owner;
				List<IIcon> list = new List<IIcon>();
				foreach (IDocumentObject obj in chain.Links)
				{
					if (obj is GroupObject)
						continue;
					if (obj is IPin pin)
					{
						if (pin.PinningTarget != Guid.Empty)
							continue;
					}
					list.Add(obj.Icon);
				}

				this._icons = list.ToArray();
				this._boxes = new RectangleF[list.Count];
			}
		}
		/// <summary>
		/// Box i is resolved through ObjectFromIndex(i), i.e. by ChainIndex, and falls back to the
		/// base tooltip when no box hits.
		/// </summary>
		public override bool ShowTooltipAt(PointF point)
		{
			for (int i = 0; i < this._boxes.Length; i++)
			{
				if (this._boxes[i].Contains(point))
				{
					IDocumentObject obj = ((Chain)this.Owner).ObjectFromIndex(i);
					if (obj != null)
					{
						UI.Tooltip.Frame.Show(obj.Icon, obj.Nomen.Name, obj.Nomen.Info, false, false);
						return true;
					}
				}
			}
			return base.ShowTooltipAt(point);
		}

		/// <summary>
		/// Three icons give 3*24 = 72, plus 4, plus (3-1)*4 = 8 of padding, for 84. Boxes span
		/// left+2..26, left+30..54 and left+58..82, leaving 2 at the right. Zero icons still
		/// reserve one slot: 24+4 = 28.
		/// </summary>
		protected override void LayoutCentralBox(Font font)
		{
			base.LayoutCentralBox(font);
			this.EnsureIcons();
			if (this._boxes == null)
				return;

			int middleCount = Math.Max(this._icons.Length, 1);
			int iconsWidth = middleCount * 24;
			int pinningWidth = 4;
			int paddingWidth = (middleCount - 1) * 2 * 2;
			int totalWidth = iconsWidth + pinningWidth + paddingWidth;
			this.CentralBox = RectangleF.FromCenter(this.CentralBox.Center, new SizeF(totalWidth, this.CentralBox.Height));

			float m = this.CentralBox.MiddleY;

			float x = this.CentralBox.Left;
			x += 2;
			for (int i = 0; i < this._icons.Length; i++)
			{
				this._boxes[i] = RectangleF.FromCenter(new PointF(x + 12, m), new SizeF(24, 24));
				x += 24;
				x += 4;
			}

			this.ContentBox = this.CentralBox.AdjustSides(-2);
		}
		protected override void DrawContent(Context context, Skin skin, Capsule capsule, Shade shade)
		{
			DrawIcon(context, skin, capsule, shade);
		}
		/// <summary>
		/// Icons are drawn only while the skin's icon fade is positive, each box scaled by that
		/// fade.
		/// </summary>
		protected override void DrawIcon(Context context, Skin skin, Capsule capsule, Shade shade)
		{
			if (this._icons == null)
				return;

			if (skin.Fades.Icon > 0)
			{
				Editor.Instance?.Canvas._iconRendering.Start();
				for (int i = 0; i < this._icons.Length; i++)
				{
					IIcon icon = this._icons[i];
					RectangleF box = this._boxes[i];
					box = box.Scale(skin.Fades.Icon);
					icon.Draw(new IconContext(context, box, shade.Apex));
				}
				Editor.Instance?.Canvas._iconRendering.Stop();
			}

			using (Pen bright = new Pen(new Color(1.0f, 1.0f, 1.0f, 0.5f), 1))
			using (Pen dark = new Pen(new Color(0.0f, 0.0f, 0.0f, 0.1f), 1))
			{
				// Separators span the slab from 3 units below its top to 3 units above its bottom.
				float topY = capsule.Slab.Apex.Top + 3;
				float bottomY = capsule.Slab.Apex.Bottom - 3;
				for (int i = 1; i < this._boxes.Length; i++)
				{
					//Icon boundaries on the right edge:
					float x = this._boxes[i].Left;
					// The dark line at left-3 and the bright one at left-2 both fall inside the
					// 4-unit gap after the previous box, which ends at left-4.
					context.Graphics.DrawLine(dark, x - 3, topY, x - 3, bottomY);
					context.Graphics.DrawLine(bright, x - 2, topY, x - 2, bottomY);
				}
			}
		}
	}
}
