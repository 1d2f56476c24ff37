/*
 * Holds the context a script needs during a solution and adapts component data access to a typed
 * Run call: three inputs are read, passed to Run, and its two outputs are written back.
 */
using System;
using System.Threading;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Doc;

namespace Grasshopper2.Types
{
	public abstract partial class ScriptInstance
	{
		private DisplayBag _displayBag;

		public ScriptInstance(Component owner, Solution solution)
		{
			Solution = solution ?? throw new ArgumentNullException("solution");
			// The token can only be read after the null check above has passed.
			Token = solution.Token;
			Component = owner ?? throw new ArgumentNullException("owner");
		}

		protected Component Component { get; }

		protected Solution Solution { get; }

		protected CancellationToken Token { get; }

		protected DisplayBag Display
		{
			get
			{
				DisplayBag displayBag = _displayBag;
				if (displayBag == null)
				{
					lock (this)
					{
						// The field is read again inside the lock, so two racing threads still
						// create only one bag.
						displayBag = _displayBag;
						if (displayBag == null)
						{
							displayBag = new DisplayBag(Component, Solution.Id, null);
							_displayBag = displayBag;
						}
					}
				}
				return displayBag;
			}
		}

		/// <summary>
		/// Tests the field directly, so checking never creates a bag.
		/// </summary>
		public bool HasDisplay => _displayBag != null;

		public virtual void BeforeRun() { }

		public virtual void AfterRun() { }

		public void RunInternal(IDataAccess access)
		{
			access.GetTwig(0, out Twig<int> A);
			access.GetItem(1, out string Bb);
			access.GetIPear(2, out IPear Cc);
			// Turns the twig into a plain int array for Run.
			int[] Aa = A.ToItemArray(ToArrayMethod.Always);
			Run(Aa, Bb, Cc, out Pear<Rhino.Geometry.Mesh> Mm, out Rhino.Geometry.Point3d[] Pp);
			access.SetPear(0, Mm);
			access.SetTwig(1, Pp, (MetaData[])null, (bool[])null);
		}
	}
}
