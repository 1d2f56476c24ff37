/*
 * Bridges IronPython trace callbacks to the shared execution tracer. Trace looks up the tracer and
 * code registered for an id, converts the Python line through the transformer stack, and records a
 * call, line, return or exception frame. The first three carry a PyExecScope that lists the
 * frame's globals and then its locals. Expanding a Python object lists its attribute dictionary,
 * and both paths use the PyExecValue.IsValid filter.
 */
using Microsoft.Scripting.Actions;
using Microsoft.Scripting.Runtime;
using IronPython.Runtime;
using IronPython.Runtime.Types;
using IronPython.Runtime.Exceptions;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Languages.IronPython2;

public static class IronPythonTracer
{
    sealed class PyExecScope : ExecFrameScope
    {
        readonly TraceBackFrame _frame;

        public PyExecScope(TraceBackFrame frame) => _frame = frame;

        /// <summary>
        /// Globals come first, then locals. A dictionary that is not a PythonDictionary contributes
        /// nothing.
        /// </summary>
        public override IEnumerable<ExecSlot> GetSlots() =>
            GetVariables(_frame.f_globals as PythonDictionary, true)
            .Concat(GetVariables(_frame.f_locals as PythonDictionary)
            );

        public override bool TryEval(ExecExpression expression, out ExecValue? result)
        {
            // Expression evaluation is not supported in this scope, so every request reports
            // failure.
            result = null;
            return false;
        }
        
        static IEnumerable<ExecSlot> GetVariables(PythonDictionary? variables, bool global = false)
        {
            if (variables is null) yield break;

            var kind = global ? ExecSlotKind.Global : ExecSlotKind.Local;
            foreach (var variable in variables)
            {
                var id = variable.Key.ToString();
                // Names and values that IsValid rejects, such as functions or modules, are not
                // listed as slots.
                if (!PyExecValue.IsValid(id, variable.Value)) continue;
                var expression = ExecExpression.FromMember(id);
                yield return new PyExecSlot(expression, id, variable.Value, kind);
            }
        }
    }

    sealed class PyExecSlotId : ExecSlotIdentity
    {
        public PyExecSlotId(ExecSlotKind kind, ExecSlotAccess access, string id) :
            base(kind, access, "untyped", id)
        { }

        /// <summary>
        /// The compact flag is ignored, and the same type identifier is returned either way.
        /// </summary>
        public override string GetTypeRepr(bool compact) => TypeIdentifier;
    }

    sealed class PyExecSlot : ExecSlot
    {
        public PyExecSlot(ExecExpression expression, string id, object value, ExecSlotKind kind, ExecSlotAccess access = default) :
            base(new PyExecSlotId(kind, GetStorage(access, id), id), expression, value)
        { }

        public PyExecSlot(ExecSlotIdentity id, ExecValue value) : base(id, value)
        {

        }

        static ExecSlotAccess GetStorage(ExecSlotAccess access, string id)
        {
            // Names starting with two underscores, such as __name__, get the ImplicatedPython flag
            // added to whatever access was passed in.
            if (id.StartsWith("__"))
            {
                access |= ExecSlotAccess.ImplicatedPython;
            }
            return access;
        }
    }

    sealed class PyExecValue : ExecValue
    {
        public static bool IsValid(string id, object? value)
        {
            // Names are rejected by prefix or exact match. For example, "__ironpy_x" and "_scope1"
            // fail, while "__init__" passes this check.
            if (id.StartsWith("$") ||
                id.StartsWith("__all") ||
                id.StartsWith("__ironpy_") ||
                id.StartsWith("__id__") ||
                id.StartsWith("__this__") ||
                id.StartsWith("__transformers__") ||
                id.StartsWith("_scope") ||
                id.StartsWith("__dict") ||
                id.StartsWith("__dict") ||
                id == "print_function" ||
                id == "exit")
            {
                return false;
            }

            var type = value?.GetType();
            // A null value is kept, since there is no type to reject.
            if (type is null) return true;

            if (typeof(PythonFunction).IsAssignableFrom(type) ||
                typeof(PythonModule).IsAssignableFrom(type) ||
                typeof(Scope).IsAssignableFrom(type) ||
                typeof(NamespaceTracker).IsAssignableFrom(type)) return false;

            return true;
        }

        public PyExecValue(ExecExpression expr, object? value) : base(expr, value)
        {
        }

        public override ExecSlot[] Expand(bool unrollSeqs)
        {
            if (!CanExpand) return Array.Empty<ExecSlot>();

            // Only IPythonObject values are expanded here; anything else falls back to the base
            // expansion.
            if (m_value is IPythonObject pyObject)
            {
                // Expansion is cached: after the first success, later calls return the stored
                // slots and ignore unrollSeqs.
                if (m_expanded) return m_slots.Values.ToArray();

                try
                {
                    // Keys are turned into strings in a dictionary first. If two keys give the
                    // same text, ToDictionary throws, and the error is logged and rethrown below.
                    var newSlots = pyObject.Dict
                    .ToDictionary(p => p.Key.ToString(), p => p.Value)
                        .Where(p => IsValid(p.Key, p.Value))
                        .Select(p => new PyExecSlot(Expression.EvalGet(p.Key), p.Key, p.Value, ExecSlotKind.Attribute, default))
                        .ToArray();

                    foreach (var slot in newSlots)
                    {
                        m_slots[slot.Expression] = slot;
                    }
                    m_expanded = true;
                    m_unrolledSeqs = false;

                    return m_slots.Values.ToArray();
                }
                catch (Exception exc)
                {
                    RhinoCode.Logger.Error($"Error expanding items of ipy object | {exc}");
                    throw;
                }
            }

            return base.Expand(unrollSeqs);
        }

        protected override bool TryCreateSlot(ExecSlotIdentity id, ExecValue value, out ExecSlot? slot)
        {
            slot = null;

            // The same name-and-value filter used for frame variables and attributes decides
            // whether a slot is created.
            if (IsValid(id.Identifier, value))
            {
                slot = new PyExecSlot(id, value);
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Maps code ids to their tracers and code; Trace does nothing for ids not registered here.
    /// </summary>
    public static TracerTrackerByCodeId Tracker { get; } = new TracerTrackerByCodeId();

    public static void Trace(
        Guid id, TraceBackFrame tbframe, string execEvent, string pythonFrameId, object c,
        TransformerStack transformerStack, string exceptId, string exceptMessage, string exceptTrace)
    {
        // Tracing stops early when no tracer is registered, the tracer cannot trace right now, or
        // no code is registered for the id.
        if (!Tracker.TryGetTracer(id, out var tracer) || !tracer.CanTrace || !Tracker.TryGetCode(id, out var code)) return;

        var ctx = code.ContextTracker.CurrentContextId;

        // Frames whose filename does not convert to a URI are skipped.
        if (tbframe.f_code.co_filename.ToUri() is not { } file) return;
        var frameId = ctx.GetFrameId(pythonFrameId);
        var framePosition = new TextPosition((int)tbframe.f_lineno);
        // The frame line is converted through the transformer stack into the Modified source
        // group. A result of zero or less has no matching line, so the event is dropped.
        var transformedPosition = transformerStack.ConvertPosition(SourceGroup.Modified, framePosition);

        if (transformedPosition.LineNumber <= 0) return;

        var frameRef = new CodeReference(file, transformedPosition.LineNumber);
        ExecFrame? frame;

        var threadId = ctx.GetThreadId();
        switch (execEvent)
        {
        case "call":
            frame = ExecFrame.OnCall(ctx, threadId, frameId, frameRef, new PyExecScope(tbframe));
            break;
        case "line":
            frame = ExecFrame.OnLine(ctx, threadId, frameId, frameRef, new PyExecScope(tbframe));
            break;
        case "return":
            frame = ExecFrame.OnReturn(ctx, threadId, frameId, frameRef, new PyExecScope(tbframe));
            break;
        case "exception":
            frame = ExecFrame.OnException(ctx, threadId, frameId, frameRef, exceptId, exceptMessage, exceptTrace);
            break;
        // Opcode events and any unrecognized event name produce no frame.
        case "opcode":
            return;
        default:
            return;
        }

        tracer.Trace(frame);
    }
}
