/*
 * Keeps a list of Code choices with a current index and a bound editor model, and reports the
 * current choice when the index is valid. Read and Write do nothing here.
 */
using System.Linq;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects;

public class CodesAspect<TEditor> : ChoiceListAspect<Code>, ICodesAspect
	where TEditor: ICodeEditor
{
    protected TEditor m_model;

	public CodesAspect()
	: base(0)
	{
	}

	public bool TryGetCurrent(out Code code)
	{
		code = null;
		// ElementAtOrDefault gives null for an index outside the list, such as -1 or a value past
		// the end, so TryGetCurrent then returns false.
		var value = this.ElementAtOrDefault(CurrentIndex);
		if (value is not null)
		{
			code = value;
			return true;
		}
		return false;
	}

    public virtual void Bind(TEditor model)
    {
        m_model = model;
    }

    public virtual void Read(IReader reader)
    {
    }

    public virtual void Write(IWriter writer)
    {
    }
}
