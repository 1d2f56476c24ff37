/*
 * Binder-based aspect whose Read and Write do nothing unless overridden.
 */
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
	public abstract class Aspect : Binder, IAspect
	{
		public virtual void Read(IReader reader)
		{

		}

		public virtual void Write(IWriter writer)
		{

		}
	}
}
