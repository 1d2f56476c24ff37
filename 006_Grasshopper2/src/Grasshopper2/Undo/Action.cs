/*
 * Base for one undoable step, which flips between State.Undo and State.Redo. Each direction has an
 * optional Prepare hook and a required Perform. Calling either in the wrong state throws. Failures
 * inside the hooks are logged and reported as false. State and Response are stored as 32-bit
 * integers under fixed keys.
 */
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using GrasshopperIO;

namespace Grasshopper2.Undo
{
	public abstract class Action : IStorable
	{
		/// <summary>
		/// A new action starts in the Undo state because it describes work that has just been done.
		/// </summary>
		protected Action(Effects response)
		{
			State = State.Undo;
			Response = response;
		}

		/// <summary>
		/// Reads the keys written by Store. Subclasses that override Store must call the base so
		/// these two values round-trip.
		/// </summary>
		protected Action(IReader reader)
		{
			State = (State)reader.Integer32("State");
			Response = (Effects)reader.Integer32("Response");
		}

		public virtual void Store(IWriter writer)
		{
			writer.Integer32("State", (int)State);
			writer.Integer32("Response", (int)Response);
		}

		public Effects Response { get; }

		public State State { get; internal set; }

		/// <summary>
		/// Preparing leaves State unchanged, so Prepare may run before Perform without losing the
		/// ability to perform.
		/// </summary>
		public bool PrepareUndo(Document doc)
		{
			if (State != State.Undo)
				throw UndoException.CannotUndo;

			try
			{
				PrepareUndoInternal(doc);
				return true;
			}
			catch (System.Exception e)
			{
				Logger.Add(e, "Action.PrepareUndo(Document doc)");
				return false;
			}
		}

		protected virtual void PrepareUndoInternal(Document doc) { }

		public bool PerformUndo(Document doc)
		{
			if (State != State.Undo)
				throw UndoException.CannotUndo;

			try
			{
				PerformUndoInternal(doc);
				return true;
			}
			catch (System.Exception e)
			{
				Logger.Add(e, "Action.PerformUndo(Document doc)");
				return false;
			}
			finally { State = State.Redo; }
		}

		public bool PrepareRedo(Document doc)
		{
			if (State != State.Redo)
				throw UndoException.CannotRedo;

			try
			{
				PrepareRedoInternal(doc);
				return true;
			}
			catch (System.Exception e)
			{
				Logger.Add(e, "Action.PrepareRedo(Document doc)");
				return false;
			}
		}

		protected virtual void PrepareRedoInternal(Document doc) { }

		public bool PerformRedo(Document doc)
		{
			if (State != State.Redo)
				throw UndoException.CannotRedo;

			try
			{
				PerformRedoInternal(doc);
				return true;
			}
			catch (System.Exception e)
			{
				Logger.Add(e, "Action.PerformRedo(Document doc)");
				return false;
			}
			finally { State = State.Undo; }
		}

		protected abstract void PerformUndoInternal(Document doc);
		protected abstract void PerformRedoInternal(Document doc);

		/// <summary>
		/// The default is false: an action never absorbs another unless a subclass says so.
		/// </summary>
		public virtual bool Extends(Action action) => false;
	}
}
