/*
 * Keeps a lazily built, strongly typed function for a graph UI and rebuilds it from the argument
 * set. Any FunctionChanged raised by the base class clears the cached function, and the next read
 * of Func calls CreateFromArguments to rebuild it. Inserting and removing vectors works only when
 * VariableArguments is true. Those methods edit Arguments and then rebuild the function at once,
 * so Func reflects the edit straight away.
 */
using System;
using System.ComponentModel;
using Grasshopper2.Types.Functions;
using GrasshopperIO;

namespace Grasshopper2.UI.Graphing;

public abstract class FunctionUi<T> : FunctionUi where T : Function
{
    #region Fields
    private T _function;
    #endregion

    #region Constructors
    protected FunctionUi(T original, Icon.IIcon icon)
        : base(original, icon)
    {
        _function = original;
        // Clearing rather than rebuilding defers the cost to the next read of Func, so several
        // argument events in a row lead to a single rebuild.
        FunctionChanged += (sender, e) => _function = null;
    }

    protected FunctionUi(IReader reader)
        : base(reader)
    {
        // The reading constructor leaves the cache empty, so the first read of Func builds the
        // function from the stored arguments.
        FunctionChanged += (sender, e) => _function = null;
    }
    #endregion

    #region Methods
    [EditorBrowsable(EditorBrowsableState.Never)]
    protected internal void OverrideFunctionCache(T function)
        => _function = function;
    #endregion

    #region FunctionUi overrides

    [EditorBrowsable(EditorBrowsableState.Never)]
    public override Function Function => Func;

    protected abstract T CreateFromArguments();

    public T Func => _function ??= CreateFromArguments();

    public override bool CanInsertVector(Rhino.Geometry.Point2d location, out Rhino.Geometry.Point2d actualLocation)
    {
        actualLocation = location;

        if (!VariableArguments)
            return false;

        var func = Func;

        if (func is not null)
        {
            var fy = func.Y(location.X);

            // Where the function is undefined at the clicked X (NaN), the point is snapped to the
            // nearest graph point within a radius of 100 instead. An Unset result makes the method
            // return false.
            actualLocation = !double.IsNaN(fy)
                ? new Rhino.Geometry.Point2d(location.X, fy)
                : EstimateProjection(location, 100d);
        }

        return actualLocation.IsValid;
    }

    public override bool TryInsertVector(Rhino.Geometry.Point2d location)
    {
        if (!VariableArguments)
            return false;

        int p = Arguments.LowestUnusedIndex();
        Nomen nomen = new Nomen($"Grip {p}", $"Grip {p} for function {Nomen.Name}.");
        Arguments.AddVector(p, nomen, location);
        // The function is rebuilt right away so Func already includes the new grip when this
        // returns.
        _function = CreateFromArguments();
        return true;
    }

    public override bool TryRemoveVectors(VectorArgument[] vectors)
    {
        if (!VariableArguments)
            return false;

        int oc = Arguments.Count;

        foreach (var vector in vectors)
        {
            if (CanRemoveVector(vector))
            {
                // Find the node in the arguments that matches this vector
                Arguments.Delete(vector.Index, true);
            }
        }

        _function = CreateFromArguments();

        int c = Arguments.Count;

        // Returns true only if the argument count dropped, meaning at least one vector was
        // deleted. The function is rebuilt either way.
        return oc != c;
    }

    protected override bool CanRemoveVector(VectorArgument vector) => VariableArguments;
    #endregion
}
