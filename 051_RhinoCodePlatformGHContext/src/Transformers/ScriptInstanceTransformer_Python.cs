using System;
using System.Text;
using System.Text.RegularExpressions;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Text;

namespace RhinoCodePlatform.GH.Context.Transformers
{
    /// <summary>
    /// Rewrites a GH Python ScriptInstance to a runnable Python code for execution.
    /// </summary>
    /// <remarks>
    /// This transformer is a more complex transformer that injects script wrapper code
    /// as well as setting up the script context for execution.
    /// </remarks>
    public sealed class ScriptInstanceTransformer_Python : TextTransformer
    {
        private readonly Regex _instanceFinder;
        private readonly string _instanceBase;
        private readonly string _instanceBaseRoot;

        /// <summary>
        /// Computes Script Instance info of the text and code.
        /// </summary>
        /// <param name="code">The Code containing the text.</param>
        /// <param name="text">The text for inspection.</param>
        /// <param name="previous">The previous text instance.</param>
        /// <param name="instanceFinder">The script matcher for the current language.</param>
        /// <param name="solveFinder">The solve replaceable text finder for the current language.</param>
        /// <param name="displayFinder">The display replaceable text finder for the current language.</param>
        /// <returns>
        /// The script instance info.
        /// </returns>
        public static ScriptInstanceInfo GetInstanceInfo(
          ICode code,
          string text,
          ScriptInstanceInfo previous,
          Regex instanceFinder,
          Regex solveFinder,
          Regex displayFinder)
        {
            bool hasInstance = instanceFinder.IsMatch(text);
            bool hasSolve = solveFinder.IsMatch(text);
            bool hasDisplay = displayFinder.IsMatch(text);

            var transition = previous.HasInstance
              ? (hasInstance ? ScriptModeTransition.None : ScriptModeTransition.ToScriptMode)
              : (hasInstance ? ScriptModeTransition.ToSDKMode : ScriptModeTransition.None);

            var instanceInfo = new ScriptInstanceInfo(code,
              hasInstance: hasInstance,
              hasSolveOverrides: hasSolve,
              hasPreviewOverrides: hasDisplay,
              transition: transition);

            return instanceInfo;
        }

        /// <summary>
        /// Create a new Text Transformer.
        /// </summary>
        /// <param name="instanceFinder">The script matcher for the current language.</param>
        /// <param name="instanceBase">The script base type for the current language.</param>
        public ScriptInstanceTransformer_Python(Regex instanceFinder, string instanceBase)
        {
            _instanceFinder = instanceFinder
              ?? throw new ArgumentNullException(nameof(instanceFinder));

            _instanceBase = instanceBase
              ?? throw new ArgumentNullException(nameof(instanceBase));

            // Only the first dotted segment is imported; for example,
            // "GhPython.Component.PythonInstance" imports "GhPython".
            _instanceBaseRoot = _instanceBase.Split('.')[0];
        }

        const int DELTA_LINES_COUNT = 3; // imports added before the declaration

        /// <summary>
        /// Transform a Python script text for Grasshopper.
        /// </summary>
        /// <param name="context">The build context to work with.</param>
        /// <param name="code">The code to work with.</param>
        /// <param name="text">The text to transform.</param>
        /// <param name="xformedText">The transformed text for execution.</param>
        /// <returns></returns>
        public override bool Transform(BuildContext context, ICode code, string text, out string xformedText)
        {
            int position = 1;
            string name = string.Empty;
            var xformedCode = new StringBuilder();
            var xformedConverter = new TextLineConverter();

            // The text's own indentation unit is reused for every injected line, so the generated
            // methods match the user's Python block style.
            string defaultIndentation = text.GetIndentation();

            foreach (var line in text.ToLines(true))
            {
                // Replace ScriptInstance class declaration
                // class Script_Instance(object):
                // to
                // class Script_Instance(GhPython.Component.PythonInstance):
                var match = _instanceFinder.Match(line);
                if (match.Success)
                {
                    // Only the last match's name is kept, and it is the class that the trailer
                    // code at the end instantiates.
                    name = match.Groups["name"].Value;

                    // These three import lines are the DELTA_LINES_COUNT lines that precede the
                    // class line.
                    xformedCode.AppendLine($"from System.Collections import ICollection as __pynet_system_icollection__");
                    xformedCode.AppendLine($"from System.Collections import IEnumerable as __pynet_system_ienumerable__");
                    xformedCode.AppendLine($"import {_instanceBaseRoot}");
                    xformedCode.AppendLine($"class {name}({_instanceBase}):");
                    // remove this line, insert three more lines, ensure one more line remains
                    // 1 + 3
                    xformedConverter.Move(position, DELTA_LINES_COUNT);
                    // Each injected line starts with CRLF and the block ends with one, so the
                    // declaration line is closed and nothing is joined to the user's next line.
                    xformedCode.Append(""
                      + $"\r\n{defaultIndentation}def __initContext(self, _context):"
                      + $"\r\n{defaultIndentation}{defaultIndentation}global ghenv"
                      + $"\r\n{defaultIndentation}{defaultIndentation}ghenv = _context.Inputs.Get(\"ghenv\")"
                      + $"\r\n{defaultIndentation}{defaultIndentation}global ghdoc"
                      + $"\r\n{defaultIndentation}{defaultIndentation}ghdoc = _context.Inputs.Get(\"ghdoc\")"
                      + $"\r\n{defaultIndentation}{defaultIndentation}__builtins__['ghenv'] = ghenv"
                      + $"\r\n{defaultIndentation}{defaultIndentation}__builtins__['ghdoc'] = ghdoc"
                      + $"\r\n{defaultIndentation}{defaultIndentation}import scriptcontext"
                      + $"\r\n{defaultIndentation}{defaultIndentation}scriptcontext.id = 2"
                      + $"\r\n{defaultIndentation}{defaultIndentation}scriptcontext.doc = ghenv.LegacyDocument"
                      + $"\r\n{defaultIndentation}def __deinitContext(self):"
                      + $"\r\n{defaultIndentation}{defaultIndentation}__builtins__['ghenv'] = None"
                      + $"\r\n{defaultIndentation}{defaultIndentation}import scriptcontext"
                      + $"\r\n{defaultIndentation}{defaultIndentation}scriptcontext.id = 0"
                      + $"\r\n{defaultIndentation}{defaultIndentation}scriptcontext.doc = None"
                      // invoke script lifecycle
                      + $"\r\n{defaultIndentation}def Initialize(self): self.__enter__()"
                      + $"\r\n{defaultIndentation}def Dispose(self): self.__exit__()"
                      // invoke Solve directly
                      + $"\r\n{defaultIndentation}def InvokeRunScript(self, _context, _code):"
                      + $"\r\n{defaultIndentation}{defaultIndentation}getattr(_code, 'SetTracing', lambda _: None)(True)" // implicit
                      + $"\r\n{defaultIndentation}{defaultIndentation}_args = []"
                      + $"\r\n{defaultIndentation}{defaultIndentation}for _input in _code.Inputs:"
                      + $"\r\n{defaultIndentation}{defaultIndentation}{defaultIndentation}if getattr(_input, 'IsHidden', True): continue"
                      // most derived usage of the scrit context so far
                      + $"\r\n{defaultIndentation}{defaultIndentation}{defaultIndentation}_res, _value = _context.Inputs.TryGet(_input)"
                      + $"\r\n{defaultIndentation}{defaultIndentation}{defaultIndentation}_args.append(_value if _res else None)"
                      // solve the Python script
                      + $"\r\n{defaultIndentation}{defaultIndentation}self.__initContext(_context)"
                      + $"\r\n{defaultIndentation}{defaultIndentation}_outputs = self.RunScript(*_args)"
                      + $"\r\n{defaultIndentation}{defaultIndentation}self.__deinitContext()"
                      + $"\r\n{defaultIndentation}{defaultIndentation}_outcount = _code.Outputs.Count"
                      // normalize outputs
                      + $"\r\n{defaultIndentation}{defaultIndentation}if not isinstance(_outputs, str) and isinstance(_outputs, (tuple, list, __pynet_system_icollection__, __pynet_system_ienumerable__)):"
                      + $"\r\n{defaultIndentation}{defaultIndentation}{defaultIndentation}if _outcount != len(_outputs):"
                      + $"\r\n{defaultIndentation}{defaultIndentation}{defaultIndentation}{defaultIndentation}if _outcount == 1: _outputs = [list(_outputs)]"
                      + $"\r\n{defaultIndentation}{defaultIndentation}{defaultIndentation}{defaultIndentation}else: raise Exception('Output count mismatch. Check number of items returned from RunScript() method')"
                      + $"\r\n{defaultIndentation}{defaultIndentation}else:"
                      + $"\r\n{defaultIndentation}{defaultIndentation}{defaultIndentation}_outputs = [_outputs]"
                      + $"\r\n{defaultIndentation}{defaultIndentation}{defaultIndentation}_outcount = 1"
                      // Assign the outputs to the script output context
                      + $"\r\n{defaultIndentation}{defaultIndentation}_index = 0"
                      + $"\r\n{defaultIndentation}{defaultIndentation}for _output in _code.Outputs:"
                      + $"\r\n{defaultIndentation}{defaultIndentation}{defaultIndentation}if _index >= _outcount: break"
                      + $"\r\n{defaultIndentation}{defaultIndentation}{defaultIndentation}_context.Outputs.Set(_output, _outputs[_index])"
                      + $"\r\n{defaultIndentation}{defaultIndentation}{defaultIndentation}_index += 1"
                      + $"\r\n");

                    // make sure new positions are maintained
                    xformedConverter.Move(position + 1, 41); // new lines inserted
                }
                else
                {
                    xformedCode.AppendLine(line);
                }

                position++;
            }
            // This End passes the incremented position, unlike the C# transformer, which passes
            // position - 1.
            xformedConverter.End(position);

            // The trailer is added only when a class was found. It adds default __enter__ and
            // __exit__ when the class has none, because Initialize and Dispose call them.
            if (!string.IsNullOrEmpty(name))
            {
                xformedCode.Append(""
                  // __enter__ 
                  + "\r\n"
                  + $"def __gh_enter__(self):"
                  + $"\r\n{defaultIndentation}return self"
                  + $"\r\nif not hasattr({name}, \"__enter__\"): setattr({name}, \"__enter__\", __gh_enter__)"

                  // __exit__ 
                  + "\r\n"
                  + $"\r\ndef __gh_exit__(self):"
                  + $"\r\n{defaultIndentation}return self"
                  + $"\r\nif not hasattr({name}, \"__exit__\"): setattr({name}, \"__exit__\", __gh_exit__)"
                  + "\r\n"
                  + $"\r\n__ghscript_instance__ = {name}()"
                  + $"\r\n__ghscript_res__, __ghscript_context__ = __this__.TryGetContext()"
                  + $"\r\nif __ghscript_res__: __ghscript_context__.Outputs[\"__gh_scriptinstance__\"] = __ghscript_instance__"
                  + "\r\n");
            }

            base.PositionConverter = xformedConverter;
            xformedText = xformedCode.ToString();
            return true;
        }
    }
}
