using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Execution;
using System;
using System.Threading.Tasks;

namespace RhinoCodePlatform.GH.Context
{
    /// <summary>
    /// Represents a scriptable Grasshopper object functionality.
    /// This interface describes the user-facing API of Grasshopper script components.
    /// </summary>
    public interface IScriptObject : IScriptComponent, IScriptAttribute
    {
        /// <summary>
        /// Gets or sets whether the script object uses an external script.
        /// </summary>
        bool HasExternScript { get; set; }

        /// <summary>
        /// Get or sets whether the script object captures its script text while loading.
        /// </summary>
        bool CaptureScript { get; set; }

        /// <summary>
        /// Gets or sets whether the script object captures its output variable while loading.
        /// </summary>
        bool CaptureOutput { get; set; }

        /// <summary>
        /// Gets or sets whether the script objects grafts its output variable.
        /// </summary>
        bool GraftOutput { get; set; }

        /// <summary>
        /// Gets a value indicating whether the script object has a non-empty script.
        /// </summary>
        bool HasScript { get; }

        /// <summary>
        /// Gets a value indicating whether the script object has build errors that are that may
        /// impede functionality.
        /// </summary>
        bool HasErrors { get; }

        /// <summary>
        /// Tries to retrieve the code object for this script object.
        /// </summary>
        bool TryGetCode(out Code code);

        /// <summary>
        /// Applies the script paramaters to the actual, internal component sources.
        /// </summary>
        void ParamsApply();

        /// <summary>
        /// Records the current parameters as the component's parameters.
        /// </summary>
        void ParamsCollect();

        /// <summary>
        /// Records the current state of the script object.
        /// </summary>
        /// <param name="name">The name of what should be recorded.</param>
        void RecordScriptState(string name);

        /// <summary>
        /// Compiles script objects that are configured for this.
        /// </summary>
        Task ReBuild();

        /// <summary>
        /// Compiles script objects using a specified build strategy.
        /// </summary>
        Task ReBuild(BuildKind kind);

        /// <summary>
        /// Recalculates script objects that are configured for this.
        /// </summary>
        Task ReCompute();

        /// <summary>
        /// Recalculates script objects using a specified build strategy.
        /// </summary>
        Task ReCompute(BuildKind kind);

        /// <summary>
        /// Redraws the script render object.
        /// </summary>
        void ReDraw();

        /// <summary>
        /// Expires the script object.
        /// </summary>
        void Expire();

        /// <summary>
        /// Gets the rectangle that encompasses this script object.
        /// </summary>
        Eto.Drawing.Rectangle GetBounds();

        /// <summary>
        /// Adds an Error diagnosis to the diagnosis collection.
        /// </summary>
        void AddError(Diagnosis diagnosis);

        /// <summary>
        /// Adds an Error diagnosis in the context of specified build context.
        /// </summary>
        /// <param name="context">Build context defining the resource and type of operation for which this error should occur.</param>
        /// <param name="diagnosis">Diagnosis that describes the error.</param>
        void AddError(BuildContext context, Diagnosis diagnosis);

        /// <summary>
        /// Adds an execution error to the collection.
        /// </summary>
        /// <param name="context">Build context defining the resource and type of operation for which this error should occur.</param>
        /// <param name="exception">Exception that caused this error diagnosis.</param>
        void AddError(BuildContext context, Exception exception);

        /// <summary>
        /// Marks the object and its attributes to require re-build on a subsequent attempt.
        /// </summary>
        void Modify();

        /// <summary>
        /// Tells Grasshopper to save the component, and the definition that it's part of.
        /// This is useful depending on what you want to communicate to the user, e.g.
        /// a step towards a state that can be considered save-worthy.
        /// </summary>
        void Save();
    }
}
