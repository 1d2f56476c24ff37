/*
 * Turns callbacks from instrumented script code into exec frames for the tracer registered for
 * that script. Each callback finds its tracer and code by id in Tracker, or by walking the call
 * stack for an assembly that carries a source id. It also turns exceptions into ExecuteTrace
 * objects by matching each line of the exception text with a regex. Line numbers are mapped back
 * to source positions through the code's text transformers for the build kind.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages.Roslyn.Core;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Languages.Roslyn;

public static class RoslynTracer
{
	public static TracerTrackerByCodeId Tracker { get; } = new TracerTrackerByCodeId();

	const string RHINOCODE_NS = "Rhino.Runtime.Code";

	static readonly Regex s_csLineParser = new(@"\s*at\s+(?:__RhinoCodeScript__\.\<__RunScript__\>.+__)?(?<func>.+?)(?:\|.+)?\((?<args>.*)\).+in\s(?<file>.+):line\s(?<line>.+)");

	/// <summary>
	/// NoInlining keeps the stack shape fixed. Index 2 skips the private Trace and this wrapper and
	/// lands on the instrumented caller.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void Trace(Guid id, Uri uri, int lineNumber, int execEventKind, Scope scope)
		=> Trace(id, uri, lineNumber, execEventKind, scope, 2);

	/// <summary>
	/// Returns true in every case, so ANDing the call into a condition leaves that condition's
	/// value unchanged.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static bool TraceCondition(Guid id, Uri uri, int lineNumber, int execEventKind, Scope scope)
	{
		Trace(id, uri, lineNumber, execEventKind, scope, 2);
		return true;
	}

	public static void TraceCatch(
		Guid id,
		Uri uri,
		Exception exception)
	{
		// Debug stop exceptions are not reported as exceptions.
		if (exception is Execution.Debugging.DebugStopException)
		{
			return;
		}

		if (!TryGetTracer(id, out var tracer, out var code) ||
			!tracer.CanTrace)
		{
			return;
		}

		var contextId = code.ContextTracker.CurrentContextId;
		var threadId = contextId.GetThreadId();

		var execEx = CreateException(code, BuildKind.Debug, exception);
		// The parsed line is used only when the exception's first reference points at this uri
		// with a positive line. Otherwise the debugger's current frame supplies the line.
		var lineNumber = uri.Equals(execEx.Trace.Reference.Uri) && execEx.Position.LineNumber > 0 ?
			execEx.Position.LineNumber : code.DebugControls.Results.CurrentThread.CurrentFrame.Reference.Position.LineNumber;

		var reference = new CodeReference(uri, lineNumber, 0);
		// An exception frame followed by a return frame, so the tracer sees the frame close.
		tracer.Trace(ExecFrame.OnException(contextId, threadId, ExecFrameId.Empty, reference, execEx));
		tracer.Trace(ExecFrame.OnReturn(contextId, threadId, ExecFrameId.Empty, reference, Scope.EmptyScope));
	}

	public static ExecuteException CreateException(
		Code code,
		BuildKind buildKind,
		Exception exception)
	{
		if (TryParseException(code, buildKind, exception, out var trace))
		{
			return new ExecuteException(exception.Message, trace);
		}

		return new ExecuteException(exception.Message);
	}

	public static ExecuteException CreateKnownException(
		Code code,
		BuildKind buildKind,
		ExecuteException exception)
	{
		// Only exit exceptions are rebuilt with a parsed trace; any other exception is returned
		// unchanged.
		if (exception is ExitException exit)
		{
			if (TryParseException(code, buildKind, exception, out var trace))
			{
				return new ExitException(exit.ExitCode, exit.Message, trace);
			}
			return new ExitException(exit.ExitCode, exit.Message);
		}

		return exception;
	}

	public static bool TryParseException(
		Code code,
		BuildKind buildKind,
		Exception exception,
		[NotNullWhen(true)] out ExecuteTrace? trace)
	{
		CodeReference? firstRef = null;
		var rawUri = code.Uri ?? StorageExtensions.EmptyUri;
		var traces = new List<ExecuteTraceLine>();
		var lineNumber = 1;
		// The first line of the exception text is replaced by a "Type: message" entry, and later
		// lines are matched as stack frames.
		var lines = exception.ToString().ToLines(true);
		foreach (var line in lines)
		{
			if (1 == lineNumber)
			{
				var errType = exception.GetType().Name;
				var errLine = errType + ": " + exception.Message;
				traces.Add(ExecuteTraceLine.FromException(errLine, errType, exception.Message));
				lineNumber++;
				continue;
			}

			var mtchLine = s_csLineParser.Match(line);
			if (mtchLine.Success)
			{
				var codeRef = CodeReference.Empty;
				var textPos = TextPosition.None;

				var fileString = mtchLine.Groups["file"].Value;
				if (fileString.ToUri() is Uri refUri && int.TryParse(mtchLine.Groups["line"].Value, out var refPos))
				{
					// Maps the line number in the generated source back to the user's text
					// position for this build kind.
					textPos = new TextPosition(code.Text.Transformers.ConvertPosition(buildKind, new TextPosition(refPos)));
					codeRef = new CodeReference(refUri, textPos);
					// Keeps the first frame whose uri is the script's own, and stays null while
					// frames point elsewhere.
					firstRef ??= refUri.Equals(rawUri) ? codeRef : null;
				}

				var args = mtchLine.Groups["args"].Value
						.Split(',')
						.Select(s => s.Trim())
						.Where(s => !s.StartsWith("<>"))
						.ToArray();
				var func = mtchLine.Groups["func"].Value;
				var stackFrame = func + "(" + string.Join(", ", args) + ")";
				// The script entry method is shown as Main().
				if (line.Contains("__RhinoCodeScript__.__RunScript__("))
				{
					stackFrame = "Main()";
				}

				var lineText = $"    at {stackFrame} in {fileString}";

				// Frames with a mapped positive line become source links, flagged as system when
				// func is in the Rhino.Runtime.Code namespace. Lines the regex does not match are
				// left out.
				if (textPos.LineNumber > 0)
				{
					lineText += $":line {textPos.LineNumber}";
					var isSystem = func.StartsWith(RHINOCODE_NS);
					traces.Add(ExecuteTraceLine.FromSourceLink(lineText, stackFrame, codeRef, isSystem));
				}
				else
				{
					traces.Add(ExecuteTraceLine.FromText(lineText));
				}
			}
			lineNumber++;
		}

		if (traces.Count > 0)
		{
			trace = new ExecuteTrace(firstRef ?? CodeReference.Empty, traces);
			return true;
		}

		trace = null;
		return false;
	}

	/// <summary>
	/// Variables captured at a trace point. Keys starting with "__" are marked as instrumentation,
	/// and TryEval never evaluates anything.
	/// </summary>
	public sealed class Scope
		: ExecFrameScope
	{
		private readonly (string Key, object Value)[] _scope;

		public Scope((string Key, object Value)[] scope) => _scope = scope;

		public static Scope EmptyScope { get; } = new Scope([]);

		public override IEnumerable<ExecSlot> GetSlots()
		{
			foreach (var (Key, Value) in _scope)
			{
				var expression = ExecExpression.FromMember(Key);
				var accessType = Key.StartsWith("__")
					? ExecSlotAccess.Instrumentation
					: ExecSlotAccess.Variable;

				var identity = new ExecSlotIdentity(
					ExecSlotKind.Roslyn,
					accessType,
					Key);

				var value = new ExecValue(expression, Value);
				yield return new ExecSlot(identity, value);
			}
		}

		public override bool TryEval(
			ExecExpression expression,
			[NotNullWhen(true)] out ExecValue? result)
		{
			result = null;
			return false;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	static void Trace(Guid id, Uri uri, int lineNumber, int execEventKind, Scope scope, int callerFrame)
	{
		if (!TryGetTracer(id, out var tracer, out var code) ||
			!tracer.CanTrace)
		{
			return;
		}

		var contextId = code.ContextTracker.CurrentContextId;
		var stack = new StackTrace();
		var frame = stack.GetFrame(callerFrame);
		var reference = new CodeReference(uri, lineNumber, 0);
		var threadId = contextId.GetThreadId();
		var frameId = contextId.GetFrameId(frame);
		// Event kinds other than call start, check and end are ignored.
		switch ((ExecEvent) execEventKind)
		{
			case ExecEvent.CallStart:
				tracer.Trace(ExecFrame.OnCall(contextId, threadId, frameId, reference, scope));
				break;
			case ExecEvent.CallCheck:
				tracer.Trace(ExecFrame.OnLine(contextId, threadId, frameId, reference, scope));
				break;
			case ExecEvent.CallEnd:
				tracer.Trace(ExecFrame.OnReturn(contextId, threadId, frameId, reference, scope));
				break;
			default:
				break;
		}
	}

	private static bool TryGetTracer(Guid id, out IExecTracer? tracer, out Code? code)
	{
		// The direct lookup needs both a tracer and the code for the id. Otherwise the call stack
		// is searched.
		if (Tracker.TryGetTracer(id, out tracer) && Tracker.TryGetCode(id, out code))
			return true;
		return TryGetCallerId(out tracer, out code);
	}

	private static bool TryGetCallerId(
		[NotNullWhen(true)] out IExecTracer? tracer,
		[NotNullWhen(true)] out Code? code)
	{
		tracer = null;
		code = null;
		bool result = false;

		var stackTrace = new StackTrace();
		var frames = stackTrace.GetFrames();
		// Remembers assemblies already checked so that frames from the same assembly are not
		// inspected twice.
		var asmNames = new HashSet<string>();
		Guid id = default;
		foreach (var frame in frames)
		{
			var type = frame.GetMethod()!.ReflectedType!;
			if (type is null || type == typeof(RoslynTracer))
				continue;

			var asm = type.Assembly;
			var asmName = asm.FullName!;
			if (asmNames.Contains(asmName))
				continue;
			// The first assembly on the stack with a source id that has both a tracer and code
			// registered wins.
			if (SourceIdentityAttribute.TryGetSourceId(asm, ref id) &&
				Tracker.TryGetTracer(id, out tracer) &&
				Tracker.TryGetCode(id, out code))
			{
				result = true;
				break;
			}

			asmNames.Add(asmName);
		}

		return result;
	}
}
