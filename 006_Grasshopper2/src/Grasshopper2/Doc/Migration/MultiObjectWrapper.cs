/*
 * Gathers document objects for migration under names kept in their custom values, then wires them
 * by those names. A name may end in "[index]" to pick a modular input or output. Angle relay
 * components can be inserted between old parameters and the new objects. Objects returns a
 * filtered copy, with an optional migration group. The wrapper itself refuses to enter a document:
 * its DocumentChanged handler logs and throws once a new document is set, and its compute, expire
 * and layout do nothing.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Framework;
using Grasshopper2.Extensions;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.SpecialObjects;
using Grasshopper2.Interop;
using Grasshopper2.UI;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.Doc.Migration
{
	public sealed class MultiObjectWrapper : DocumentObject
	{
		/// <summary>
		/// Never null; Add replaces it with a longer array instead of growing it in place.
		/// </summary>
		private IDocumentObject[] _objects;

		public MultiObjectWrapper(string title, params IDocumentObject[] objects) : base(Nomen.Empty)
		{
			if (!string.IsNullOrWhiteSpace(title))
				CustomValues.Set("Title", title);

			// A null or empty argument gives an empty array.
			if (objects.IsNullOrEmpty())
				_objects = [];
			else
				_objects = objects;

			DocumentChanged += DocumentChangedHandler;
		}

		public IDocumentObject[] Objects
		{
			get
			{
				// Works on a copy, so filtering and grouping never alter _objects, and each read
				// builds a fresh result.
				var ret = _objects.Duplicate();

				// Remove invalid objects.
				for (int i = ret.Length - 1; i >= 0; i--)
					if (ret[i] is null || !ReferenceEquals(ret[i], ret[i].FoundingObject))
						ret = ret.RemoveAt(i);

				// Remove duplicate objects.
				for (int i = ret.Length - 1; i > 0; i--)
					for (int j = i - 1; j >= 0; j--)
						if (ReferenceEquals(ret[i], ret[j]))
						{
							// Scanning from the end keeps earlier indices valid and keeps the
							// first occurrence, e.g. [A, B, A] loses index 2 and becomes [A, B].
							ret = ret.RemoveAt(i);
							break;
						}

				// Automatic grouping.
				string groUp = CustomValues.Get("Title", string.Empty);
				// With a title, a new green group holding the filtered objects is appended on
				// every read, flagged with MigrationGroup.
				if (!string.IsNullOrWhiteSpace(groUp))
				{
					var grp = new GroupObject(OpenColor.Family.Green, ret)
					{
						UserName = groUp
					};
					grp.CustomValues.Set("MigrationGroup", true);
					ret = ret.Append(grp);
				}

				return ret;
			}
		}

		/// <summary>
		/// The name is stored under the key every Find overload matches. Objects added without a
		/// name can never be found, and with duplicate names Find returns the first one added.
		/// </summary>
		public void Add(string name, IDocumentObject obj)
		{
			if (!string.IsNullOrWhiteSpace(name))
				obj.CustomValues.Set("MultiObjectWrapperName", name);

			_objects = _objects.Append(obj);
		}

		/// <summary>
		/// An index on the source selects an output and an index on the target selects an input.
		/// Example: Connect("A[1]", "B[0]") wires output 1 of A to input 0 of B and shows both
		/// modular parameters. An object that is itself a parameter is used directly. The two
		/// parameters are then aligned with OCD.Fixed.Left, and the target is moved vertically by
		/// verticalMotion.
		/// </summary>
		public void Connect(string source, string target, int verticalMotion = 0, bool align = true)
		{
			source = ParseName(source, out int o);
			target = ParseName(target, out int i);
			var src = Find(source);
			var trg = Find(target);
			var b = src as IParameter ?? Find(source, o);
			var p = trg as IParameter ?? Find(i, target);
			Parameters.Connections.Connect(b, p);

			// Reveals the parameter only when the name carried an index.
			if (src is Component ssc && o >= 0)
				IGH_Component.ShowModularOutput(ssc, o);
			if (trg is Component scc && i >= 0)
				IGH_Component.ShowModularInput(scc, i);

			if (!align)
				return;

			OCD.AlignObjects(b, p, OCD.Fixed.Left);
			if (verticalMotion != 0)
				trg.Attributes.Move(0f, verticalMotion);
		}

		/// <summary>
		/// Example: "Mass[3]" has '[' at 4, reads a substring of length 7 - 4 - 2 = 1, i.e. "3",
		/// and returns "Mass". A name without a trailing "]" returns unchanged with index -1.
		/// </summary>
		string ParseName(string name, out int index)
		{
			index = -1;
			if (name.EndsWith("]"))
			{
				var lIx = name.LastIndexOf('[');
				var s = name.Substring(lIx + 1, name.Length - lIx - 2);
				index = int.Parse(s);
				name = name.Substring(0, lIx);
			}
			return name;
		}
		
		/// <summary>
		/// Looks up and shows the named output, then hands it to source.Transfer.
		/// </summary>
		public IParameter Extract(string name, IGH_Param source)
		{
			name = ParseName(name, out int index);

			var param = Find(name, index);

			if (Find(name) is Component comp)
			{
				IGH_Component.ShowModularOutput(comp, index);
			}

			source.Transfer(param);
			return param;
		}

		public IDocumentObject Find(string name)
		{
			foreach (var obj in _objects)
				if (string.Equals(obj.CustomValues.Get("MultiObjectWrapperName", string.Empty), name, StringComparison.Ordinal))
					return obj;

			return null;
		}

		/// <summary>
		/// The argument order decides the lookup: (name, index) returns an output, and (index,
		/// name) returns an input.
		/// </summary>
		public IParameter Find(string name, int outputIndex)
		{
			foreach (var obj in _objects)
				if (obj is Component mod && string.Equals(obj.CustomValues.Get("MultiObjectWrapperName", string.Empty), name, StringComparison.Ordinal))
					return mod.Parameters.Output(outputIndex);

			return null;
		}

		public IParameter Find(int inputIndex, string name)
		{
			foreach (var obj in _objects)
				if (obj is Component mod && string.Equals(obj.CustomValues.Get("MultiObjectWrapperName", string.Empty), name, StringComparison.Ordinal))
					return mod.Parameters.Input(inputIndex);

			return null;
		}

		/// <summary>
		/// Chooses between two component ids based on the source's UseDegrees; if reading that flag
		/// throws, the first id is kept. It returns null when no proxy is found or the emitted
		/// object is not a Component.
		/// </summary>
		public Component AddAngle(string name, IGH_Param source)
		{
			var modularAngleGuid = new Guid("00000000-D78A-4771-9C11-7FF4B7D3B668");
			try
			{
				if (source.UnderlyingObject.UseDegrees)
					modularAngleGuid = new Guid("00000000-F423-4FFE-AAF2-D1B8A024B445");
			}
			catch { }
			var modularAngleProxy = ObjectProxies.FindById(modularAngleGuid);
			var modularAngle = modularAngleProxy?.Emit() as Component;
			if (modularAngle is not null)
			{
				name = ParseName(name, out int index);
				var target = Find(index, name);
				// Added without a name, so the relay never matches a Find.
				Add(null, modularAngle);

				modularAngle.CustomValues.Set("MigrationRelay", true);
				modularAngle.CustomValues.Set("MigrationRelayInput", 0);
				modularAngle.CustomValues.Set("MigrationRelayOutput", 0);

				// Moves the source's incoming wiring and expression onto relay input 0 and its
				// modifiers onto the target, then feeds relay output 0 into the target input.
				source.TransferWiring(modularAngle.Parameters.Input(0));
				source.TransferExpression(modularAngle.Parameters.Input(0));
				source.TransferModifiers(target);
				Parameters.Connections.Connect(modularAngle.Parameters.Output(0), target);
				OCD.AlignObjects(modularAngle, target, OCD.Fixed.Right);
				return modularAngle;
			}
			return null;
		}

		public Component AddAngleOutput(string name, IGH_Param source)
		{
			var modularAngleGuid = new Guid("00000000-45AA-4F96-9FC0-A4C3B4A1CBE2");
			int s = 0;
			try
			{
				// With degrees the relay's output 1 is used instead of output 0, and that index is
				// recorded in MigrationRelayOutput.
				if(source.UnderlyingObject.UseDegrees)
					s = 1;
			}
			catch { }
			var modularAngleProxy = ObjectProxies.FindById(modularAngleGuid);
			var modularAngle = modularAngleProxy?.Emit() as Component;
			if (modularAngle is not null)
			{
				name = ParseName(name, out int index);
				var target = Find(name, index);
				Add(null, modularAngle);

				modularAngle.CustomValues.Set("MigrationRelay", true);
				modularAngle.CustomValues.Set("MigrationRelayInput", 0);
				modularAngle.CustomValues.Set("MigrationRelayOutput", s);

				// The named output feeds relay input 0, and the source's downstream wiring and
				// expression move onto relay output s.
				Parameters.Connections.Connect(target, modularAngle.Parameters.Input(0));

				source.TransferWiring(modularAngle.Parameters.Output(s));
				source.TransferExpression(modularAngle.Parameters.Output(s));
				source.TransferModifiers(target);
				OCD.AlignObjects(target, modularAngle.Parameters.Input(0), OCD.Fixed.Left);
				return modularAngle;
			}
			return null;
		}

		public override ObjectSolutionState State => ObjectSolutionState.Irrelevant;
		
		#region nonsense

		void DocumentChangedHandler(object sender, ObjectDocumentEventArgs e)
		{
			if (e.NewDocument is not null)
			{
				string message = "MultiObjectWrapper objects may never be added to documents.";
				Diagnostics.Logger.Add(Diagnostics.Level.Error, message);
				throw new MigrationException(message);
			}
		}

		public override IObjectConnectivity Connectivity => new ObjectConnectivity(InstanceId);

		public override SolutionData Compute(Solution solution, CallStack stack) => null;

		public override void Expire()
		{
		}

		protected override IAttributes CreateAttributes() => new LocalAttributes(this);

		private sealed class LocalAttributes : Attributes<MultiObjectWrapper>
		{
			public LocalAttributes(MultiObjectWrapper owner) : base(owner)
			{
				// Bounds stay fixed at 30×30 because Layout and InvalidateLayout do nothing.
				Bounds = new RectangleF(0f, 0f, 30f, 30f);
			}

			protected override void Draw(Context context, Skin skin, Grasshopper2.UI.Primitives.Capsule capsule)
			{
				context.Graphics.DrawShape(capsule.Slab, OpenColor.Grape6);
			}
			public override void InvalidateLayout() { }
			public override void Layout(Shape shape) { }
		}

		#endregion
	}
}
