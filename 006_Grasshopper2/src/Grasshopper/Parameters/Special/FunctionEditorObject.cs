using Eto.Drawing;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Types.Functions;
using Grasshopper.Types.Functions.Standard;
using GrasshopperIO;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.InputPanel;

namespace Grasshopper.Parameters.Special;

/// <summary> Provides access to a controller that allows the user to interactively edit a collection of functions. </summary>
[IoId("00000000-ADA7-428B-904A-82C8025DA5FA")]
public sealed class FunctionEditorObject : Parameter<Function>, ISolutionPriority
{
    /// <summary>
    /// The default has the user name "func" and falls back to a cosine function.
    /// </summary>
    public FunctionEditorObject() : this("func", null) { }
    internal readonly object EditorLock = new();
    public FunctionEditorObject(string userName, Function? function)
        : base(new Nomen("Function Editor", "An editor for functions in the form f:X→Y, (X,Y ∈ R).", "Params", "Input", 1, Rank.Normal, null), Access.Item)
    {
        UserName = userName;
        function ??= new CosineFunction();
        Editor = new FunctionEditorBase();
        // The initial frame covers -2 to 2 on both axes.
        Editor.SetFrameLimits(-2, 2, - 2, 2);
        Editor.Add(function.Ui);
        AssignFunctionsToPersistentData();
    }
    protected override IAttributes CreateAttributes() => new FunctionEditorAttributes(this);
    public override void AppendToInputPanel(InputPanel panel) => AppendUserNameInput(panel);

    /// <summary> Gets the controller that the user interacts with. </summary>
    public FunctionEditorBase Editor { get; }
    /// <summary> Updates the persistent data store with the current content of the editor. </summary>
    internal void AssignFunctionsToPersistentData()
    {
        lock (EditorLock)
        {
            var data = Tree<Function>.Empty;

            for (var i = 0; i < Editor.Count; i++)
            {
                var ui = Editor[i];
                // Functions ranked Obscure stay in the editor but are left out of the output data.
                if (ui.Rank == Rank.Obscure) continue;
                var pear = new Pear<Function>(ui.Function);
                // can safely call zero here, as the function editor object only
                // supports scalar data. it can become more flexible if necessary.
                data = data.Add(Path.Zero, [pear]);
            }

            PersistentData = data;
        }
        // This runs outside the lock, so a solution started by the expiry cannot be held up by the
        // editor lock.
        Document?.Solution.DelayedExpire(this);
    }

    // i/o
    public FunctionEditorObject(IReader reader) : base(reader)
    {
        // The stored frame is normalised on load. No frame limits are set here, unlike the default
        // constructor.
        Editor = new FunctionEditorBase { Frame = reader.EtoFrameF("Frame").Normalise() };
        Editor.Add(System.Array.FindAll(reader.StorableArray<FunctionUi>("Functions"), f => f != null));
    }
    public override void Store(IWriter writer)
    {
        base.Store(writer);

        // The frame and the function list are written under the editor lock, so they match each
        // other and a concurrent FunctionsChanged cannot change them mid-write.
        lock (EditorLock)
        {
            writer.EtoFrameF("Frame", Editor.Frame);
            writer.StorableArray("Functions", Editor.All);
        }
    }
}
