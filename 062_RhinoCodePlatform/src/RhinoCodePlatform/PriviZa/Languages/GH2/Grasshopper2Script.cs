/*
 * Turns a script's text into a Grasshopper 2 script component and builds it, for Python and C#. It
 * ships starter templates and the patterns that find the Script_Instance class, its RunScript
 * method and its BeforeRun, AfterRun and Draw overrides. Two nested transformers rewrite a plain
 * script into a Script_Instance class. The static helpers set up the input and output converters
 * and invoke RunScript on a built instance. The instance part of Grasshopper2Script adds compile
 * references and text transformers to each Code it creates. It builds and caches the script
 * instance in TryBuild and reads and writes the code with a Grasshopper reader or writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;

using GrasshopperIO;

using Grasshopper2.Components;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;

using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution.Profiling;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;
using Rhino.Runtime.Code.Editing;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Context;
using RhinoCodePlatform.GH.Context.Specifiers;
using RhinoCodePlatform.GH.Context.Transformers;
using RhinoCodePlatform.GH2.IO;
using RhinoCodePlatform.PriviZa.Languages.GH2.Converters;
using RhinoCodePlatform.PriviZa.Languages.GH2.Legacy;

namespace RhinoCodePlatform.PriviZa.Languages.GH2
{
  public partial class Grasshopper2Script : Script
  {
    #region by language
    /// <summary>
    /// Finds a Python RunScript definition; the lazy params group stops at the first closing
    /// parenthesis, so "def RunScript(self, x, y)" captures "self, x, y".
    /// </summary>
    static readonly Regex s_pyRunFinder =
      new Regex
      (
        @"def RunScript\((?<params>[\s\S]+?)?\)"
      );

    /// <summary>
    /// The plain templates are top-level scripts with no Script_Instance class; they assign output
    /// A and print it.
    /// </summary>
    public static readonly SourceCode PY3Script = new SourceCode
    (
      LanguageSpec.Python3,
      "Script",
      "\"\"\"Grasshopper Script\"\"\"\r\nA = \"Hello Python 3 in Grasshopper!\"\r\nprint(A)\r\n"
    );

    public static readonly SourceCode PY3ScriptWithPackage = new SourceCode
    (
      LanguageSpec.Python3,
      "Script (With Numpy)",
      "\"\"\"Grasshopper Script (With Numpy)\"\"\"\r\n# requirements: numpy\r\n\r\nimport numpy as np\r\n\r\n# numpy array with random values\r\nA = np.random.rand(7)\r\n\r\nprint(A)\r\n"
    );

    public static readonly SourceCode PY2Script = new SourceCode
    (
      LanguageSpec.Python2,
      "Script",
      "\"\"\"Grasshopper Script\"\"\"\r\nA = \"Hello Python 2 in Grasshopper!\"\r\nprint(A)\r\n"
    );
    #endregion

    #region PYScriptInstance
    /// <summary>
    /// This Python instance template is shared: the Python 3 and Python 2 instance templates below
    /// reuse its Text, so editing it changes all three.
    /// </summary>
    public static readonly SourceCode PYScriptInstance = new SourceCode
    (
      LanguageSpec.Python,
      "Script Instance",
      @"""""""Grasshopper Script Instance""""""
import System
import Rhino
import Grasshopper2

import rhinoscriptsyntax as rs
import math

class Script_Instance(Grasshopper2.Components.GH_ScriptInstance):
    # fields are shared by every iteration and stay until the script changes.
    # iterations can run in parallel so keeping them thread safe is up to you

    # runs once before the first iteration
    def BeforeRun(self):
        self.count = 0

    # runs once for every iteration of the solution
    def RunScript(self, x, y):
        self.count += 1
        return x + y

    # runs once after the last iteration
    def AfterRun(self):
        self.Print(""Solved {} iterations"".format(self.count))
"
    );

    public static readonly SourceCode PYScriptInstanceWithDraw = new SourceCode
    (
      LanguageSpec.Python,
      "Script Instance (With Preview)",
      @"""""""Grasshopper Script Instance (With Preview)""""""
import System
import Rhino
import Grasshopper2

from Grasshopper2.Data import Pear
from Rhino.Geometry import Circle, Point3d

import rhinoscriptsyntax as rs
import math

class Script_Instance(Grasshopper2.Components.GH_ScriptInstance):
    def BeforeRun(self):
        self.circles = []

    def RunScript(self, x, y):
        # offset by iteration so every circle is drawn clear of the others
        circle = Circle(Point3d(x + (self.Iteration * 3.0), y, 0.0), 1.0)
        self.circles.append(circle)
        return circle.Circumference

    # draws into the rhino viewports. keep whatever is drawn on the instance
    def Draw(self, bag, token):
        for circle in self.circles:
            bag.AddCurve(Pear[Circle].Create(circle))
"
    );

    /// <summary>
    /// Only the language differs from PYScriptInstance; the body is the same string.
    /// </summary>
    public static readonly SourceCode PY3ScriptInstance = new SourceCode
    (
      LanguageSpec.Python3,
      "Script Instance",
      PYScriptInstance.Text
    );

    public static readonly SourceCode PY3ScriptInstanceWithDraw = new SourceCode
    (
      LanguageSpec.Python3,
      "Script Instance (With Preview)",
      PYScriptInstanceWithDraw.Text
    );

    public static readonly SourceCode PY2ScriptInstance = new SourceCode
    (
      LanguageSpec.Python2,
      "Script Instance",
      PYScriptInstance.Text
    );

    public static readonly SourceCode PY2ScriptInstanceWithDraw = new SourceCode
    (
      LanguageSpec.Python2,
      "Script Instance (With Preview)",
      PYScriptInstanceWithDraw.Text
    );
    #endregion

    #region CSScriptInstance
    /// <summary>
    /// The C# templates mirror the Python ones: plain scripts first, then Script_Instance classes
    /// with solve hooks, a viewport preview or an input panel.
    /// </summary>
    public static readonly SourceCode CSScript = new SourceCode
    (
      LanguageSpec.CSharp,
      "Script",
      "// Grasshopper Script\r\nusing System;\r\n\r\nA = \"Hello C# Scripting!\";\r\n\r\nConsole.WriteLine(A);\r\n"
    );

    public static readonly SourceCode CSScriptWithPackage = new SourceCode
    (
      LanguageSpec.CSharp,
      "Script (With Nuget Package)",
      "// Grasshopper Script (With Nuget Package)\r\n#r \"nuget: RestSharp, 106.11.7\"\r\n\r\nusing System;\r\nusing System.Collections.Generic;\r\nusing Rhino;\r\n\r\nusing RestSharp;\r\nusing RestSharp.Authenticators;\r\n\r\nvar client = new RestClient(\"https://httpbin.org\");\r\nvar request = new RestRequest(\"get\", DataFormat.Json);\r\nvar response = client.Get(request);\r\n\r\nConsole.WriteLine(response.Content);\r\n\r\nA = response.Content;\r\n"
    );

    public static readonly SourceCode CSScriptInstance = new SourceCode
    (
      LanguageSpec.CSharp,
      "Script Instance",
      @"// Grasshopper Script Instance
using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;

using Grasshopper2.Components;
using Grasshopper2.Data;

public class Script_Instance : GH_ScriptInstance
{
  // fields are shared by every iteration and stay until the script changes.
  // iterations can run in parallel so keeping them thread safe is up to you
  int _count;

  // runs once before the first iteration
  public override void BeforeRun()
  {
    _count = 0;
  }

  // runs once for every iteration of the solution
  private void RunScript(double X, double Y, ref double A)
  {
    A = X + Y;

    // Interlocked because iterations can run at the same time.
    // a plain _count++ would lose increments
    System.Threading.Interlocked.Increment(ref _count);
  }

  // runs once after the last iteration
  public override void AfterRun()
  {
    Print($""Solved {_count} iterations"");
  }
}
"
    );

    /// <summary>
    /// The lock around _circles in this template matters because RunScript iterations may run in
    /// parallel while Draw enumerates the same list.
    /// </summary>
    public static readonly SourceCode CSScriptInstanceWithDraw = new SourceCode
    (
      LanguageSpec.CSharp,
      "Script Instance (With Preview)",
      @"// Grasshopper Script Instance (With Preview)
using System;
using System.Collections.Generic;
using System.Threading;

using Rhino;
using Rhino.Geometry;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Display;

public class Script_Instance : GH_ScriptInstance
{
  readonly List<Circle> _circles = new List<Circle>();

  public override void BeforeRun()
  {
    _circles.Clear();
  }

  private void RunScript(double X, double Y, ref double A)
  {
    // offset by iteration so every circle is drawn clear of the others
    var circle = new Circle(new Point3d(X + (Iteration * 3.0), Y, 0.0), 1.0);

    // iterations can run in parallel and this field is shared
    lock (_circles)
    {
      _circles.Add(circle);
    }

    A = circle.Circumference;
  }

  // draws into the rhino viewports. keep whatever is drawn on the instance
  public override void Draw(DisplayBag bag, CancellationToken token)
  {
    foreach (Circle circle in _circles)
    {
      bag.AddCurve(Pear<Circle>.Create(circle));
    }
  }
}
"
    );

    /// <summary>
    /// This template keeps _factor on the instance and changes it from an input panel callback;
    /// text that fails to parse as a double leaves the factor as it was.
    /// </summary>
    public static readonly SourceCode CSScriptInstanceWithPanel = new SourceCode
    (
      LanguageSpec.CSharp,
      "Script Instance (With Input Panel)",
      @"// Grasshopper Script Instance (With Input Panel)
using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.UI.InputPanel;

public class Script_Instance : GH_ScriptInstance
{
  double _factor = 2.0;

  private void RunScript(double X, double Y, ref double A)
  {
    A = (X + Y) * _factor;
  }

  // adds items to the component input panel.
  // edits land on the instance and apply on the next solve
  public override void AppendToInputPanel(InputPanel panel)
  {
    using (panel.BeginCategory(""Options""))
    {
      panel.AddLabel($""Factor is {_factor}"", italic: true);

      panel.AddText(_factor.ToString(), text =>
      {
        if (double.TryParse(text, out double factor))
        {
          _factor = factor;
        }
      }, ""Multiplier applied to the sum."");
    }
  }
}
"
    );
    #endregion

    #region general

    const string INSTANCE_TYPE = "Grasshopper2.Components.GH_ScriptInstance";
    const string INSTANCE_BASE = "RhinoCodePlatform.PriviZa.Languages.GH2.Grasshopper2ScriptInstance";
    const string INSTANCE_BASES = "GH_ScriptInstance|Grasshopper2.Components.GH_ScriptInstance";

    /// <summary>
    /// Detects an already converted C# script; it needs the exact form "public class
    /// Script_Instance : GH_ScriptInstance", with whitespace around the colon.
    /// </summary>
    static readonly Regex s_csInstanceFinder =
      new Regex(@"public\s+class\s+Script_Instance\s+:\s+(GH_ScriptInstance|Grasshopper2.Components.GH_ScriptInstance)");

    /// <summary>
    /// Unlike the finder, this accepts any public class name before the base, and captures the
    /// class part so a support transformer can rewrite the base.
    /// </summary>
    static readonly Regex s_csInstanceMatcher =
      new Regex(@"(public\s+class\s+.+\s+):\s+(GH_ScriptInstance|Grasshopper2.Components.GH_ScriptInstance)");

    /// <summary>
    /// Either BeforeRun or AfterRun counts, so a script with only one of them is treated as already
    /// having the solve hooks.
    /// </summary>
    static readonly Regex s_csSolveOverrideFinder =
      new Regex(@"void\s+(Before|After)Run\s*\(");

    /// <summary>
    /// Any "void Draw(" anywhere in the text counts as an existing preview override.
    /// </summary>
    static readonly Regex s_csDisplayOverrideFinder =
      new Regex(@"void\s+Draw\s*\(");

    /// <summary>
    /// Allows any run of access and other modifiers before "void RunScript(", so "private void
    /// RunScript(" and "public override void RunScript(" both match.
    /// </summary>
    static readonly Regex s_csRunFinder =
        new Regex(@"(?:(?:public|private|protected|internal|static|async|override|virtual|sealed|new)\s+)*void\s+RunScript\s*\(");

    /// <summary>
    /// One shared C# run-method transformer, used both by ToScriptInstance and by
    /// UpdateRunScriptSignature.
    /// </summary>
    static readonly ScriptRunMethodTransformer_CSharp s_csRunMethodTransformer = new ScriptRunMethodTransformer_CSharp(s_csRunFinder);
    #endregion

    #region ScriptInstanceTransformer_CSharp
    /// <summary>
    /// Wraps a top-level C# script into a Script_Instance class and then appends empty
    /// BeforeRun/AfterRun and Draw overrides when they were asked for and are not already there.
    /// </summary>
    sealed class CSScriptInstanceTransformer : TextTransformer
    {
      /// <summary>
      /// The default using block placed at the head of a converted script; the user's own usings
      /// replace matching entries in place or are appended after it.
      /// </summary>
      const string USINGS = "using System;\r\nusing System.Collections.Generic;\r\nusing System.Threading;\r\n\r\nusing Rhino;\r\nusing Rhino.Geometry;\r\n\r\nusing Grasshopper2.Data;\r\nusing Grasshopper2.Components;\r\nusing Grasshopper2.Display;\r\n";

      /// <summary>
      /// An empty class skeleton, parsed so that the RunScript method and converted local functions
      /// can be added as members.
      /// </summary>
      const string SCRIPTINSTANCE = "public class Script_Instance : GH_ScriptInstance\n{\n}\n";

      /// <summary>
      /// Placed as leading trivia on the generated RunScript; its trailing two spaces indent the
      /// "private" keyword that follows.
      /// </summary>
      const string SCRIPTINSTANCE_COMMENTS = "  /*\r\n" +
                                              "    Members:\r\n" +
                                              "      Component Component\r\n" +
                                              "      Document Document\r\n" +
                                              "      RhinoDoc RhinoDocument\r\n" +
                                              "      IDataAccess Access\r\n" +
                                              "      Solution Solution\r\n" +
                                              "      CallStack Callstack\r\n" +
                                              "      FleetingCustomData CustomData\r\n" +
                                              "      int Iterations\r\n" +
                                              "      int Iteration\r\n" +
                                              "\r\n" +
                                              "    Methods (Virtual & overridable):\r\n" +
                                              "      Print(string text)\r\n" +
                                              "      Print(string format, params object[] args)\r\n" +
                                              "  */\r\n" +
                                              "\r\n  ";

      /// <summary>
      /// The two flags are set once by the constructor and decide whether the solve hooks and the
      /// Draw override are appended.
      /// </summary>
      readonly bool _addSolve;
      private readonly bool _addPreview;

      public CSScriptInstanceTransformer(bool addSolve, bool addPreview)
      {
        _addSolve = addSolve;
        _addPreview = addPreview;
      }

      /// <summary>
      /// Returns true and sets xformedText only when something changed; otherwise xformedText stays
      /// null so the caller keeps its text.
      /// </summary>
      public override bool Transform(BuildContext context, ICode code, string text, out string xformedText)
      {
        bool xformed = false;

        xformedText = null;

        // New syntax reuses the script's own line ending: CRLF if the detected ending has a
        // carriage return, LF otherwise, so generated lines do not mix endings.
        SyntaxTrivia newline = text.GetLineEnding().Contains('\r') ?
          SyntaxFactory.CarriageReturnLineFeed : SyntaxFactory.LineFeed;

        string xtext = text;

        // Wrapping happens only if the script is not yet a Script_Instance, so running the
        // transformer on converted text skips straight to the override checks.
        if (!s_csInstanceFinder.IsMatch(text))
        {
          xtext = ToScriptInstance(code, text, newline);
          xformed = true;
        }

        // The checks run on the possibly wrapped text, so overrides that came from the user's
        // original script are still seen.
        bool hasSolve = _addSolve && !s_csSolveOverrideFinder.IsMatch(xtext);
        bool hasDisplay = _addPreview && !s_csDisplayOverrideFinder.IsMatch(xtext);

        // Non-short-circuit or: both flags are already computed, and parsing happens only if at
        // least one member must be added.
        if (hasSolve | hasDisplay)
        {
          // The text is reparsed here because ToScriptInstance returned a string, not a syntax
          // tree.
          SyntaxNode root = CSharpSyntaxTree.ParseText(xtext).GetRoot();

          if (root is CompilationUnitSyntax cuSyntax)
          {
            // Only the first class found directly under the compilation unit is extended; a class
            // nested in a namespace is not found, and then no members are added.
            ClassDeclarationSyntax csSyntax = cuSyntax.ChildNodes().OfType<ClassDeclarationSyntax>().FirstOrDefault();

            if (csSyntax is not null)
            {
              ClassDeclarationSyntax xcsSyntax = csSyntax;

              // One empty block with a leading newline and indent is built once and shared as the
              // body of every generated override.
              BlockSyntax xbdSyntax = SyntaxFactory.Block()
                .WithOpenBraceToken(SyntaxFactory.Token(SyntaxKind.OpenBraceToken)
                .WithLeadingTrivia(newline, s_indent)
                .WithTrailingTrivia(newline))
                .WithCloseBraceToken(SyntaxFactory.Token(SyntaxKind.CloseBraceToken)
                .WithLeadingTrivia(s_indent));

              if (hasSolve)
              {
                // Builds "public override void BeforeRun() { }" with explicit spacing trivia,
                // because SyntaxFactory nodes carry no whitespace of their own.
                var methodBefore = SyntaxFactory.MethodDeclaration(SyntaxFactory.ParseTypeName("void")
                  .WithTrailingTrivia(SyntaxFactory.Space), "BeforeRun")
                  .AddModifiers(SyntaxFactory.Token(SyntaxKind.PublicKeyword)
                  .WithLeadingTrivia(newline, s_indent).WithTrailingTrivia(SyntaxFactory.Space), SyntaxFactory.Token(SyntaxKind.OverrideKeyword)
                  .WithTrailingTrivia(SyntaxFactory.Space))
                  .WithBody(xbdSyntax)
                  .WithTrailingTrivia(newline);

                var methodAfter = SyntaxFactory.MethodDeclaration(SyntaxFactory.ParseTypeName("void")
                  .WithTrailingTrivia(SyntaxFactory.Space), "AfterRun")
                  .AddModifiers(SyntaxFactory.Token(SyntaxKind.PublicKeyword)
                  .WithLeadingTrivia(newline, s_indent).WithTrailingTrivia(SyntaxFactory.Space), SyntaxFactory.Token(SyntaxKind.OverrideKeyword)
                  .WithTrailingTrivia(SyntaxFactory.Space))
                  .WithBody(xbdSyntax)
                  .WithTrailingTrivia(newline);

                // BeforeRun and AfterRun are always added as a pair, matching the either-or check
                // done earlier.
                xcsSyntax = xcsSyntax.AddMembers(methodBefore, methodAfter);
              }

              if (hasDisplay)
              {
                // Draw gets the DisplayBag and CancellationToken parameters; those type names
                // resolve through the usings added at conversion.
                var methodDraw = SyntaxFactory.MethodDeclaration(SyntaxFactory.ParseTypeName("void")
                  .WithTrailingTrivia(SyntaxFactory.Space), "Draw")
                  .AddModifiers(SyntaxFactory.Token(SyntaxKind.PublicKeyword)
                  .WithLeadingTrivia(newline, s_indent).WithTrailingTrivia(SyntaxFactory.Space), SyntaxFactory.Token(SyntaxKind.OverrideKeyword)
                  .WithTrailingTrivia(SyntaxFactory.Space))
                  .AddParameterListParameters(SyntaxFactory.Parameter(SyntaxFactory.Identifier("bag")).WithType(SyntaxFactory.ParseTypeName("DisplayBag")
                  .WithTrailingTrivia(SyntaxFactory.Space)), SyntaxFactory.Parameter(SyntaxFactory.Identifier("token")).WithType(SyntaxFactory.ParseTypeName("CancellationToken")
                  .WithTrailingTrivia(SyntaxFactory.Space)).WithLeadingTrivia(SyntaxFactory.Space))
                  .WithBody(xbdSyntax)
                  .WithTrailingTrivia(newline);

                xcsSyntax = xcsSyntax.AddMembers(methodDraw);
              }

              // ReplaceNode returns a new tree; csSyntax is the node from the original root, so it
              // can be found in cuSyntax.
              cuSyntax = cuSyntax.ReplaceNode(csSyntax, xcsSyntax);
              // CSharpSyntaxTree.Create keeps the handmade trivia as is instead of normalizing
              // whitespace.
              xtext = CSharpSyntaxTree.Create(cuSyntax).ToString();
              xformed = true;
            }
          }
        }

        // xformedText stays null unless either step changed the text.
        if (xformed)
        {
          xformedText = xtext;
        }

        return xformed;
      }

      /// <summary>
      /// Two spaces for members and four for statements inside a member; statements moved into
      /// RunScript get s_codeIndent.
      /// </summary>
      static readonly SyntaxTrivia s_indent = SyntaxFactory.Whitespace("  ");
      static readonly SyntaxTrivia s_codeIndent = SyntaxFactory.Whitespace("    ");

      /// <summary>
      /// Builds a class from a top-level script: usings are merged, global statements become the
      /// RunScript body, local functions become private methods, and top-level types and namespaces
      /// are appended after the class.
      /// </summary>
      static string ToScriptInstance(ICode code, string text, SyntaxTrivia newline)
      {
        // The default usings are parsed into an array so each slot can be overwritten by a
        // matching user using.
        var tree = CSharpSyntaxTree.ParseText(USINGS);
        UsingDirectiveSyntax[] usings = tree.GetRoot().ChildNodes().OfType<UsingDirectiveSyntax>().ToArray();

        // Only the direct children of the compilation unit are read; using directives, global
        // statements, enums, types and namespaces are picked from them below.
        IEnumerable<SyntaxNode> nodes = CSharpSyntaxTree.ParseText(text).GetRoot().ChildNodes();

        int i = 0;

        List<UsingDirectiveSyntax> newUsings = new List<UsingDirectiveSyntax> { };
        // The first user using keeps its leading trivia, or gets a newline if it has none. The
        // last one gets a trailing newline so the class starts on its own line.
        UsingDirectiveSyntax[] textUsings = nodes.OfType<UsingDirectiveSyntax>().ToArray();
        foreach (UsingDirectiveSyntax usyntax in textUsings)
        {
          UsingDirectiveSyntax xusyntax = usyntax;

          if (i == 0)
          {
            if (usyntax.HasLeadingTrivia)
            {
              xusyntax = xusyntax.WithLeadingTrivia(usyntax.GetLeadingTrivia());
            }
            else
            {
              xusyntax = xusyntax.WithLeadingTrivia(newline);
            }
          }

          if (i == textUsings.Length - 1)
          {
            xusyntax = xusyntax.WithTrailingTrivia(newline);
          }

          // A user using replaces the first default using whose text it contains. For example, the
          // user's "using Rhino;" takes the "using Rhino;" slot, while "using System.Linq;"
          // matches no slot and is added to newUsings.
          bool match = false;
          string xuString = xusyntax.ToString();
          for (int j = 0; j < usings.Length; j++)
          {
            if (xuString.Contains(usings[j].ToString()))
            {
              usings[j] = xusyntax;
              match = true;
              break;
            }
          }

          if (!match)
          {
            newUsings.Add(xusyntax);
          }

          i++;
        }

        // First() is safe here because SCRIPTINSTANCE always parses to exactly one class.
        ClassDeclarationSyntax instSyntax = CSharpSyntaxTree.ParseText(SCRIPTINSTANCE).
          GetRoot().ChildNodes().OfType<ClassDeclarationSyntax>().First();

        BlockSyntax blockSyntax = SyntaxFactory.Block();
        var collidingTypes = new List<MethodDeclarationSyntax> { };

        // The open brace is placed on its own indented line before any statement is added.
        blockSyntax = blockSyntax.WithOpenBraceToken(blockSyntax.OpenBraceToken.
            WithLeadingTrivia(newline, s_indent).WithTrailingTrivia(newline));

        // Global statements keep their order. Each one is moved into the RunScript body except
        // local functions, which cannot live inside a method that way here and become class
        // members.
        foreach (GlobalStatementSyntax stSyntax in nodes.OfType<GlobalStatementSyntax>())
        {
          if (stSyntax.Statement is LocalFunctionStatementSyntax lfSyntax)
          {
            BlockSyntax xbdSyntax = lfSyntax.Body;

            xbdSyntax = xbdSyntax?.WithOpenBraceToken(xbdSyntax.OpenBraceToken.
              WithLeadingTrivia(s_indent));

            xbdSyntax = xbdSyntax?.WithCloseBraceToken(xbdSyntax.CloseBraceToken.
              WithLeadingTrivia(s_indent));

            // A local function is rebuilt as a private method with the same return type, name,
            // parameters and body or expression body, so the calls to it inside RunScript still
            // bind.
            var exprSyntax = SyntaxFactory.MethodDeclaration(lfSyntax.ReturnType.
              WithoutLeadingTrivia(), lfSyntax.Identifier).
              WithParameterList(lfSyntax.ParameterList).
              AddModifiers(SyntaxFactory.Token(SyntaxKind.PrivateKeyword)
              .WithTrailingTrivia(SyntaxFactory.Space)).
              WithBody(xbdSyntax).WithExpressionBody(lfSyntax.ExpressionBody).
              WithSemicolonToken(lfSyntax.SemicolonToken).WithLeadingTrivia(newline, s_indent).
              WithTrailingTrivia(newline);

            collidingTypes.Add(exprSyntax);
          }
          else
          {
            // Only the statement's leading trivia is replaced with the four-space indent, so
            // comments that led the statement are dropped.
            blockSyntax = blockSyntax.AddStatements(stSyntax.Statement.
              WithLeadingTrivia(s_codeIndent));
          }
        }

        blockSyntax = blockSyntax.WithCloseBraceToken(blockSyntax.CloseBraceToken.
              WithLeadingTrivia(s_indent));

        // RunScript is generated with no parameters; the run-method transformer called at the end
        // can rewrite its signature.
        var methodSyntax = SyntaxFactory.MethodDeclaration(SyntaxFactory.ParseTypeName("void").
          WithTrailingTrivia(SyntaxFactory.Space), "RunScript").AddModifiers(
          SyntaxFactory.Token(SyntaxKind.PrivateKeyword).WithTrailingTrivia(SyntaxFactory.Space)).
          WithBody(blockSyntax).WithLeadingTrivia(SyntaxFactory.Comment(SCRIPTINSTANCE_COMMENTS)).
          WithTrailingTrivia(newline);

        // RunScript comes first in the class, followed by the methods made from local functions.
        instSyntax = instSyntax.AddMembers(methodSyntax).
          AddMembers(collidingTypes.ToArray()).
          WithLeadingTrivia(newline);

        // Default usings, possibly replaced by user versions, come before the user usings that
        // matched none of them.
        CompilationUnitSyntax syntax = SyntaxFactory.CompilationUnit().AddUsings(
          usings.Concat(newUsings).ToArray()).AddMembers(instSyntax);

        // Enums are added separately because an enum declaration is not a TypeDeclarationSyntax.
        // Classes, structs, interfaces and records come next, then namespaces, all placed after
        // Script_Instance.
        syntax = syntax.AddMembers(nodes.OfType<EnumDeclarationSyntax>().ToArray());
        syntax = syntax.AddMembers(nodes.OfType<TypeDeclarationSyntax>().ToArray());
        syntax = syntax.AddMembers(nodes.OfType<NamespaceDeclarationSyntax>().ToArray());

        // Written out without normalization, so the file keeps the trivia set above and ends with
        // the chosen line ending.
        string final = CSharpSyntaxTree.Create(syntax.WithTrailingTrivia(newline)).ToString();

        string xformed = default;
        // If the run-method transformer reports a change, its output wins; otherwise the assembled
        // text is returned unchanged.
        if (s_csRunMethodTransformer.Transform(code, final, out xformed))
        {
          return xformed;
        }

        return final;
      }
    }
    #endregion

    #region PyScriptInstanceTransformer
    /// <summary>
    /// The Python counterpart works line by line on the text rather than on a syntax tree. The doc
    /// comment, imports and top-level statements are moved into a Script_Instance class, then a
    /// RunScript pass runs.
    /// </summary>
    sealed class PYScriptInstanceTransformer : TextTransformer
    {
      const string SCRIPTINSTANCE_DOC = "\"\"\"Grasshopper Script Instance\"\"\"";

      /// <summary>
      /// Fixed imports inserted after the doc comment of every converted Python script, ahead of
      /// the user's own imports.
      /// </summary>
      const string IMPORTS = "import System\r\n" +
                             "import Rhino\r\n" +
                             "import Grasshopper2\r\n" +
                             "\r\nimport rhinoscriptsyntax as rs\r\n";

      /// <summary>
      /// Set once by the constructor. marshInputs is passed to the RunScript transformer, and the
      /// format options decide tabs or four spaces.
      /// </summary>
      readonly bool _addSolve;
      private readonly bool _addPreview;
      private readonly bool _marshInputs;
      private readonly FormatOptions _fmtOpts;

      public PYScriptInstanceTransformer(bool addSolve, bool addPreview, bool marshInputs, FormatOptions formatOptions)
      {
        _addSolve = addSolve;
        _addPreview = addPreview;
        _marshInputs = marshInputs;
        _fmtOpts = formatOptions;
      }

      /// <summary>
      /// Here tabs are used only when the options explicitly turn spaces off; with no options at
      /// all, four spaces are used.
      /// </summary>
      public override bool Transform(BuildContext context, ICode code, string text, out string xformedText)
      {
        // As the C# transformer: a plain script is wrapped into Script_Instance, then the solve
        // and preview overrides asked for are appended to the class when it has none yet.
        string tabs = _fmtOpts?.IndentWithSpaces == false ? "\t" : "    ";
        // xformed starts true when the text still needs wrapping, so a wrap alone is enough to
        // report a change.
        bool xformed = !s_pyInstanceFinder.IsMatch(text);
        string xtext = xformed ? ToScriptInstance(code, text, tabs, _marshInputs) : text;
        // Trailing whitespace is trimmed and one newline added, so appended methods follow the
        // last line with one blank line between.
        StringBuilder builder = new StringBuilder(xtext.TrimEnd() + Environment.NewLine);
        // As in C#, a match of either BeforeRun or AfterRun suppresses both stubs; each stub has a
        // body of "pass" so the class stays valid Python.
        if (_addSolve && !s_pySolveOverrideFinder.IsMatch(xtext))
        {
          builder.Append($"\r\n{tabs}def BeforeRun(self):\r\n{tabs}{tabs}pass\r\n\r\n{tabs}def AfterRun(self):\r\n{tabs}{tabs}pass\r\n");
          xformed = true;
        }
        // The Draw stub is appended at one indent, at the end of the text like the solve stubs.
        if (_addPreview && !s_pyDisplayOverrideFinder.IsMatch(xtext))
        {
          builder.Append($"\r\n{tabs}def Draw(self, bag, token):\r\n{tabs}{tabs}pass\r\n");
          xformed = true;
        }
        // Without any change xformedText is null and the caller keeps the original text.
        xformedText = xformed ? builder.ToString() : null;
        return xformed;
      }

      /// <summary>
      /// The pieces are assembled in a fixed order, and each copier returns the index where the
      /// next one starts. Example: lines ["\"\"\"Doc\"\"\"", "import math", "A = 1"] give the doc,
      /// the default imports plus "import math", a class whose RunScript holds "A = 1" and
      /// "return", and nothing after.
      /// </summary>
      static string ToScriptInstance(ICode code, string text, string tabs, bool marshInputs)
      {
        string[] lines = text.ToLines(true);
        StringBuilder builder = new StringBuilder();

        // copy doc comment
        CopyComments(builder, ref lines, "#", "\"\"\"", "\"\"\"",
          SCRIPTINSTANCE_DOC, out int head);

        // add imports
        builder.Append(IMPORTS);

        // A user import line is kept when it starts with "from" or "import"; copying stops at the
        // first line that is neither that nor blank.
        CopyImports(builder, ref lines, head, l => l.StartsWith("from") | l.StartsWith("import"),
          out head);

        // add scriptinstance statements
        builder.Append("\r\nclass Script_Instance(Grasshopper2.Components.GH_ScriptInstance):\r\n" +
                      tabs + "def RunScript(self, x, y):\r\n");

        // process statements to remain in the run script method
        CopyMainScope(builder, ref lines, head, tabs, out head);

        // copy remaining
        CopyRemaining(builder, ref lines, head);

        string final = builder.ToString().Trim() + Environment.NewLine;

        // After the wrap, the RunScript transformer gets the text along with the marshalling flag,
        // and its output is used when it reports a change.
        var processor = new ScriptRunMethodTransformer_Python(
          s_pyRunReplacer, s_pyRunFinder, marshInputs);

        if (processor.Transform(code, final, out string xformed))
        {
          return xformed;
        }

        return final;
      }

      // e.g. python single line comment markers: "#", block: """, """ (e.g. python block string)
      static void CopyComments(StringBuilder builder, ref string[] lines,
        string singleMarker, string blockStart, string blockEnd,
        string defaultStr, out int head)
      {
        head = -1;

        bool first = false, match = false;

        bool inBlock = false;
        for (int i = 0; i < lines.Length; i++)
        {
          string line = lines[i];
          // Leading blank lines are skipped until the first non-blank line; after that, blank
          // lines are copied too.
          if (!string.IsNullOrWhiteSpace(line) || first)
          {
            first = true;

            // A line beginning with the single-line marker, "#" for Python, is copied as a
            // comment.
            if (line.StartsWith(singleMarker))
            {
              match = true;
              builder.AppendLine(line);
            }
            else if (!inBlock && line.StartsWith(blockStart))
            {
              match = true;
              string trimmed = line.TrimEnd();
              // The block stays open unless the same line also closes it. For example, the
              // 9-character line "\"\"\"Doc\"\"\"" has length 9 ≥ 6 and ends with the marker, so
              // it is closed. A bare "\"\"\"" has length 3 < 6, so the block stays open.
              inBlock = !(trimmed.Length >= blockStart.Length + blockEnd.Length && trimmed.EndsWith(blockEnd));
              builder.AppendLine(line);
            }
            else if (inBlock && line.TrimEnd().EndsWith(blockEnd))
            {
              inBlock = false;
              builder.AppendLine(line);
            }
            else if (string.IsNullOrWhiteSpace(line) | inBlock)
            {
              // Blank lines and every line inside an open block are copied as they are.
              builder.AppendLine(line);
            }
            else
            {
              // The first line that is not a comment becomes the head where the import copy
              // starts.
              head = i;
              break;
            }
          }
        }

        // With no comment at all, the default "Grasshopper Script Instance" doc string is written
        // so the result still starts with one.
        if (!match)
        {
          builder.AppendLine(defaultStr);
        }
      }

      /// <summary>
      /// A negative fromHead means the previous step found no end, and scanning starts from the
      /// first line.
      /// </summary>
      static void CopyImports(StringBuilder builder, ref string[] lines,
        int fromHead, Func<string, bool> filter, out int head)
      {
        head = -1;

        bool first = false;

        for (int i = fromHead >= 0 ? fromHead : 0; i < lines.Length; i++)
        {
          string line = lines[i];
          if (!string.IsNullOrWhiteSpace(line) || first)
          {
            first = true;

            // Only the lines accepted by the filter, plus blank lines, are copied; the first other
            // line ends the scan.
            if (filter(line))
            {
              builder.AppendLine(line);
            }
            else if (string.IsNullOrWhiteSpace(line))
            {
              builder.AppendLine(line);
            }
            else
            {
              head = i;
              break;
            }
          }
        }
      }

      /// <summary>
      /// Moves the top-level statements into RunScript, indented two levels, and stops at the first
      /// line starting with "def ", so module functions stay outside the class.
      /// </summary>
      static void CopyMainScope(StringBuilder builder, ref string[] lines,
        int fromHead, string tabs, out int head)
      {
        head = -1;

        bool first = false;
        for (int i = fromHead >= 0 ? fromHead : 0; i < lines.Length; i++)
        {
          string line = lines[i];
          if (!string.IsNullOrWhiteSpace(line) || first)
          {
            first = true;

            // Only an unindented "def " stops the scan; indented lines and other top-level lines
            // are all moved into RunScript.
            if (line.StartsWith("def "))
            {
              head = i;
              break;
            }
            else
            {
              builder.Append(tabs);
              builder.Append(tabs);
              builder.AppendLine(line);
            }
          }
        }

        // An explicit "return" ends RunScript, so the method body is never empty even when the
        // script has no statements.
        builder.Append(tabs);
        builder.Append(tabs);
        builder.AppendLine("return");

        builder.AppendLine();
        builder.AppendLine();

        // With no "def " found, head becomes lines.Length so CopyRemaining copies nothing.
        head = head < 0 ? lines.Length : head;
      }

      /// <summary>
      /// Copies every line from fromHead onward as it is, at module level after the class.
      /// </summary>
      static void CopyRemaining(StringBuilder builder, ref string[] lines, int fromHead)
      {
        for (int i = fromHead >= 0 ? fromHead : 0; i < lines.Length; i++)
        {
          builder.AppendLine(lines[i]);
        }
      }
    }
    #endregion

    /// <summary>
    /// Base type name handed to the Python instance transformers, paired with the patterns below.
    /// </summary>
    const string PY_INSTANCE_BASE = "RhinoCodePlatform.PriviZa.Languages.GH2.Grasshopper2ScriptInstance";
    const string PY_INSTANCE_BASES = "component|Grasshopper2.Components.GH_ScriptInstance";

    /// <summary>
    /// Requires no whitespace inside the parentheses, for example "class
    /// Script_Instance(component):"; the name group captures the class name.
    /// </summary>
    static readonly Regex s_pyInstanceFinder =
      new Regex(@"class\s+(?<name>.+)\((component|Grasshopper2.Components.GH_ScriptInstance)\):");

    /// <summary>
    /// Looser than the finder: whitespace is allowed around the base name, and the class part is
    /// captured for rewriting.
    /// </summary>
    static readonly Regex s_pyInstanceMatcher =
      new Regex(@"(class\s+.+)\(\s*(component|Grasshopper2.Components.GH_ScriptInstance)\s*\):");

    /// <summary>
    /// Unlike the C# pattern, this one has no "def" or "void", so any call to BeforeRun or AfterRun
    /// in the text also counts as an override.
    /// </summary>
    static readonly Regex s_pySolveOverrideFinder =
      new Regex(@"(Before|After)Run\(");

    /// <summary>
    /// Any "Draw(" in the text, including calls and text in strings, counts as an existing preview
    /// override.
    /// </summary>
    static readonly Regex s_pyDisplayOverrideFinder =
      new Regex(@"Draw\(");

    /// <summary>
    /// Singleline lets ".*?" cross line breaks, so a parameter list split over several lines is
    /// replaced as one piece.
    /// </summary>
    static readonly Regex s_pyRunReplacer =
      new Regex(@"def RunScript\(.*?\)", RegexOptions.Singleline);

    /// <summary>
    /// Matches comments and string literals so they can be skipped, and in the print group matches
    /// print not followed by an opening parenthesis; the word boundary keeps names such as
    /// printer from matching.
    /// </summary>
    protected static readonly Regex s_legacyPrintFinder =
      new Regex(@"""""""[\s\S]*?""""""|'''[\s\S]*?'''|""(?:\\.|[^""\\\n])*""|'(?:\\.|[^'\\\n])*'|#[^\n]*|(?<print>\bprint\b(?!\s*\())");
    #region overrides

    /// <summary>
    /// AutoDeclare is set on both proxy parameters; the other constructor arguments are passed as
    /// they stand.
    /// </summary>
    public static ScriptParam DocumentParam { get; } =
      new ScriptParam("ghdoc", typeof(ProxyDocument), "ghdoc",
        string.Empty, ScriptParamAccess.Item, default, true, true, default, default, default)
      { AutoDeclare = true };

    public static ScriptParam EnvironParam { get; } =
      new ScriptParam("ghenv", typeof(ProxyScriptEnv), "ghenv",
        string.Empty, ScriptParamAccess.Item, default, true, true, default, default, default)
      { AutoDeclare = true };

    /// <summary>
    /// Returns whatever TryGetParamType leaves in pType; on a failed lookup that is the value it
    /// writes, and no fallback is applied.
    /// </summary>
    static ParamType GetPYParamType(string typeName)
    {
      Params.ScriptParam.TryGetParamType(typeName, out ParamType pType);
      return pType;
    }

    #region for python converters

    /// <summary>
    /// Returns null when the converter has no Python name for the type, so callers must handle
    /// null.
    /// </summary>
    static string GetPYTypeName(string typeName)
    {
      if (!PythonStringConverter.TryConvertTypeName(typeName, out string pyType))
      {
        return null;
      }

      return pyType;
    }
    #endregion

    #region GetInstanceInfo
    /// <summary>
    /// Dispatches on language: any Python variant or C#; every other language gets
    /// ScriptInstanceInfo.Empty.
    /// </summary>
    public static ScriptInstanceInfo GetInstanceInfo(ICode code, string text,
      ScriptInstanceInfo previous)
    {
      if (LanguageSpec.Python.Matches(code.LanguageSpec))
      {
        return GetPYInstanceInfo(code, text, previous);
      }
      else if (LanguageSpec.CSharp.Matches(code.LanguageSpec))
      {
        return GetCSInstanceInfo(code, text, previous);
      }

      return ScriptInstanceInfo.Empty;
    }
    #endregion

    #region TryGetScriptInstanceTransformer
    /// <summary>
    /// Python is checked first, so Python 2 and 3 both get the line-based transformer; languages
    /// other than Python and C# return false with a null transformer.
    /// </summary>
    public static bool TryGetScriptInstanceTransformer(LanguageSpec langSpec,
      bool addSolve, bool addPreview, bool marshInputs, FormatOptions formatOptions, out ITextTransformer transformer)
    {
      transformer = null;

      if (LanguageSpec.Python.Matches(langSpec))
      {
        transformer = new PYScriptInstanceTransformer(
          addSolve, addPreview, marshInputs, formatOptions);

        return true;
      }
      else if (LanguageSpec.CSharp.Matches(langSpec))
      {
        transformer = new CSScriptInstanceTransformer(addSolve, addPreview);
        return true;
      }

      return false;
    }
    #endregion

    #region UpdateRunScriptSignature
    /// <summary>
    /// Python gets a new transformer on each call because marshInputs varies; C# reuses the shared
    /// static transformer.
    /// </summary>
    public static bool UpdateRunScriptSignature(ICode code, string text,
      out string xformed, bool marshInputs)
    {
      xformed = null;

      if (LanguageSpec.Python.Matches(code.LanguageSpec))
      {
        ScriptRunMethodTransformer_Python processor = new ScriptRunMethodTransformer_Python(
          s_pyRunReplacer, s_pyRunFinder, marshInputs);

        return processor.Transform(code, text, out xformed);
      }
      else if (LanguageSpec.CSharp.Matches(code.LanguageSpec))
      {
        return s_csRunMethodTransformer.Transform(code, text, out xformed);
      }

      return false;
    }

    /// <summary>
    /// The Code's text is updated only when the signature actually changed.
    /// </summary>
    public static bool UpdateRunScriptSignature(Code code, bool marshInputs)
    {
      if (UpdateRunScriptSignature(code, code.Text, out string xformed, marshInputs))
      {
        code.Text.Set(xformed);
        return true;
      }

      return false;
    }
    #endregion

    #region PrepareConverter

    /// <summary>
    /// Registers an input by variable name and attaches a converter shaped for its access kind.
    /// Item converts one value, List converts a twig and Tree converts a whole tree. Parameters
    /// that pick pears use pear-aware converters.
    /// </summary>
    public static void PrepareInputConverters(Code code, IScriptParameter param,
      RunContext context, ProxyDocument proxy)
    {
      var paramName = param.VariableName;
      context.Inputs.Set(paramName);

      var converter = param.Converter;

      bool hasConverter = converter is not null;

      // Only script variable parameters can pick pears; any other parameter type counts as false.
      bool hasPears = (param as ScriptComponents.Parameters.ScriptVariableParameter)?.PicksPears ?? false;

      // Dynamic Python converters are wrapped so GUID inputs are resolved against the proxy
      // document before the inner converter runs.
      if (hasConverter && converter is PythonDynamicConverter)
      {
        converter = new GuidMarshIn(proxy, converter);
      }

      switch (param.Access)
      {
        case ScriptParamAccess.Item:
        {
          // With pears and a concrete target type, the converter is lifted to the pear form. With
          // target Any and the identity pear converter, no converter is set, so values pass
          // through as they are.
          if (hasPears)
          {
            if (ParamType.Any != param.Converter.TargetType)
            {
              converter = converter.CreateItemPearConverter();
            }
            else
            {
              if (PearConverter.Identity == param.Converter.Id)
              {
                converter = null;
              }
            }
          }

          break;
        }
        case ScriptParamAccess.List:
        {
          // List and Tree inputs with no converter keep null; the shaping below only applies when
          // a converter exists.
          if (hasConverter)
          {
            if (hasPears)
            {
              converter = converter.CreateTwigConverter();
            }
            else
            {
              // Whole-list marshalling needs both the All policy and a language that can marshal
              // lists. Otherwise each item is converted on its own, targeting Item.
              if (ConvertPolicy.All == context.Inputs.ConvertPolicy && code.CanMarshLists)
              {
                converter = code.CreateListMarshaller(converter).
                  CreateTwigListConverter(TwigConverterTarget.Collection);
              }
              else
              {
                converter = converter.CreateTwigListConverter(TwigConverterTarget.Item);
              }
            }
          }
          break;
        }
        case ScriptParamAccess.Tree:
        {
          if (hasConverter)
          {
            if (hasPears)
            {
              converter = converter.CreateTreeConverter();
            }
            else
            {
              // Trees marshal as lists of lists, so the converter is wrapped in two list
              // marshallers before the tree converter is built.
              if (ConvertPolicy.All == context.Inputs.ConvertPolicy && code.CanMarshLists)
              {
                converter = code.CreateListMarshaller(
                  code.CreateListMarshaller(converter)).CreateTreeListOfListConverter(TwigConverterTarget.Collection);
              }
              else
              {
                converter = converter.CreateTreeListOfListConverter(TwigConverterTarget.Item);
              }
            }
          }
          break;
        }
      }

      // Written after the switch so the final shaped converter, which may be null, is the one
      // stored.
      context.Inputs.SetConverter(paramName, converter);
    }

    /// <summary>
    /// Registers an output and, with marshGuids, wraps its converter, or uses a bare GUID
    /// marshaller when there is none. ExpandsItems is passed along in both cases.
    /// </summary>
    public static void PrepareOutputConverters(IScriptParameter param,
      RunContext context, ProxyDocument proxy, bool marshGuids)
    {
      var paramName = param.VariableName;
      context.Outputs.Set(paramName);

      if (marshGuids)
      {
        var converter = param.Converter;
        if (converter is not null)
        {
          context.Outputs.TrySetConverter(paramName,
            new GuidMarshOut(proxy, converter, param.ExpandsItems));
        }
        else
        {
          context.Outputs.TrySetConverter(paramName,
            new GuidMarshOut(proxy, param.ExpandsItems));
        }
      }
      else
      {
        // Without GUID marshalling, outputs that have no converter are left without one.
        var converter = param.Converter;
        if (converter is not null)
        {
          context.Outputs.TrySetConverter(paramName, converter);
        }
      }
    }

    #endregion
    #region RunScript

    /// <summary>
    /// Inputs are converted before the call and outputs after it. The component and data access are
    /// passed as reserved inputs, and InvokeRunScript is found at run time on the instance's actual
    /// type through dynamic dispatch.
    /// </summary>
    public static void RunScript(RunContext context, Code code,
      object instance, Component component, IDataAccess dataAccess)
    {
      context.Inputs.ConvertAndMarsh(code);
      context.Inputs.Set("__gh_component__", component, true, true);
      context.Inputs.Set("__gh_dataAccess__", dataAccess, true, true);

      ((dynamic)instance).InvokeRunScript(context, code);
      context.Outputs.ConvertAndMarsh(code);
    }

    #endregion
    #endregion


    #region CSInstanceInfo
    /// <summary>
    /// Delegates to the shared C# instance reader with this language's finder and override
    /// patterns; previous is passed through.
    /// </summary>
    public static ScriptInstanceInfo GetCSInstanceInfo(ICode code, string text,
      ScriptInstanceInfo previous)
    {
      return ScriptInstanceTransformer_CSharp.GetInstanceInfo(code, text, previous,
        s_csInstanceFinder, s_csSolveOverrideFinder, s_csDisplayOverrideFinder);
    }
    #endregion

    #region PYInstanceInfo
    /// <summary>
    /// Same as the C# form, but with the Python finder and override patterns.
    /// </summary>
    public static ScriptInstanceInfo GetPYInstanceInfo(ICode code, string text,
      ScriptInstanceInfo previous)
    {
      return ScriptInstanceTransformer_Python.GetInstanceInfo
      (
        code, text, previous,
        s_pyInstanceFinder, s_pySolveOverrideFinder, s_pyDisplayOverrideFinder
      );
    }
    #endregion
  }

  public partial class Grasshopper2Script
  {
    #region MarshInputs
    /// <summary>
    /// The three marshalling flags are set by PrepareMarshByLanguage, copied by the copy
    /// constructor and saved and loaded with the code.
    /// </summary>
    public bool MarshInputs { get; set; }
    #endregion

    #region MarshOutputs
    public bool MarshOutputs { get; set; }
    #endregion
    #region MarshGuids
    public bool MarshGuids { get; set; }
    #endregion
  }

  /// <summary>
  /// partials
  /// </summary>
  public partial class Grasshopper2Script
  {
    #region methods
    /// <summary>
    /// The parameterless constructor and the text constructor leave the flags at false; ReadCode or
    /// a later set fills them.
    /// </summary>
    [DataConstructor]
    public Grasshopper2Script() { }

    /// <summary>
    /// Each of these runs PrepareMarshByLanguage after the base constructor, so the language is
    /// known when the flags are chosen.
    /// </summary>
    public Grasshopper2Script(LanguageIdentity langId) : base(langId) => PrepareMarshByLanguage();
    public Grasshopper2Script(Template template) : base(template) => PrepareMarshByLanguage();
    public Grasshopper2Script(string text) : base(text) { }
    public Grasshopper2Script(Uri storageUri) : base(storageUri) => PrepareMarshByLanguage();
    public Grasshopper2Script(IStorage storage) : base(storage) => PrepareMarshByLanguage();
    public Grasshopper2Script(Code code) : base(code) => PrepareMarshByLanguage();

    /// <summary>
    /// The copy constructor takes the flags from the source script instead of deriving them from
    /// the language again.
    /// </summary>
    public Grasshopper2Script(Grasshopper2Script script) : base(script)
    {
      MarshInputs = script.MarshInputs;
      MarshOutputs = script.MarshOutputs;
      MarshGuids = script.MarshGuids;
    }

    /// <summary>
    /// Cached instance info; recomputed only when IsValid reports it no longer matches the code.
    /// </summary>
    private ScriptInstanceInfo _instanceInfo = ScriptInstanceInfo.Empty;

    /// <summary>
    /// Uses the attached Code if there is one, otherwise this script as ICode, and passes the old
    /// info in so the new one can be derived from it.
    /// </summary>
    public ScriptInstanceInfo GetInstanceInfo()
    {
      ICode code;
      if (TryGetCode(out Code outer))
      {
        code = outer;
      }
      else
      {
        code = this as ICode;
      }

      if (!_instanceInfo.IsValid(code))
      {
        _instanceInfo = GetInstanceInfo(code, code.Text, _instanceInfo);
      }

      return _instanceInfo;
    }

    /// <summary>
    /// Clears only the transition part of the cached info; everything else stays cached.
    /// </summary>
    public void ResetInstanceTransition()
    {
      _instanceInfo = _instanceInfo.WithoutTransition();
    }

    /// <summary>
    /// Does nothing when no Code is attached.
    /// </summary>
    public void UpdateRunScriptSignature()
    {
      if (TryGetCode(out Code code))
      {
        UpdateRunScriptSignature(code, MarshInputs);
      }
    }

    /// <summary>
    /// Uses empty format options, so Python indentation falls back to four spaces.
    /// </summary>
    public void ConvertToScriptInstance(bool addSolve, bool addPreview)
    {
      ConvertToScriptInstance(addSolve, addPreview, FormatOptions.Empty);
    }

    /// <summary>
    /// The transformer reads this script's Text. On a change, both Text and the attached Code's
    /// text get the result so they stay in step.
    /// </summary>
    public void ConvertToScriptInstance(bool addSolve, bool addPreview, FormatOptions formatOptions)
    {
      if (TryGetScriptInstanceTransformer(LanguageSpec, addSolve, addPreview, MarshInputs,
        formatOptions, out ITextTransformer transformer) &&
      transformer.Transform(new BuildContext(), this, Text, out string xformed))
      {
        Text = xformed;

        if (TryGetCode(out Code code))
        {
          code.Text.Set(xformed);
        }
      }
    }

    /// <summary>
    /// Both CreateCode overloads pass the base result through PrepareCode, so every Code made here
    /// carries the references and transformers.
    /// </summary>
    public override Code CreateCode()
    {
      return PrepareCode(base.CreateCode());
    }

    public override Code CreateCode(Uri ownerUri)
    {
      return PrepareCode(base.CreateCode(ownerUri));
    }

    /// <summary>
    /// Order matters here: the legacy print check comes first, then the cache, then the build. For
    /// scripts with an instance, one run follows to capture it.
    /// </summary>
    public override bool TryBuild(RunContext context, out Diagnosis diagnosis)
    {
      diagnosis = Diagnosis.Empty;

      if (TryGetCode(out Code code))
      {
        // A Python 2 "print" statement fails the build with diagnostic G2IPYC01 before any compile
        // is attempted.
        if (TryFindLegacyPrintStatements(code, out var reference))
        {
          var diag = new Rhino.Runtime.Code.Diagnostics.Diagnostic("G2IPYC01", Rhino.Runtime.Code.Diagnostics.DiagnosticSeverity.Error,
            "IronPython scripts in Grasshopper 2 must use 'print()' " +
            "function instead of 'print' statement", reference);

          diagnosis = new Diagnosis(diag);
          return false;
        }

        // Returns early only when both the code is cached for this context and an instance is
        // already held.
        if (code.IsCached(context) && m_cachedInst is not null)
        {
          return true;
        }

        if (TryBuild(code, context, out diagnosis))
        {
          // Scripts with a Script_Instance must run once so the instance object can be taken from
          // the outputs.
          if (GetInstanceInfo().HasInstance)
          {
            // Output conversion is turned off for this run so the instance comes back as the raw
            // object.
            var origConPolicy = context.Outputs.ConvertPolicy;
            context.Outputs.ConvertPolicy = ConvertPolicy.None;

            // The current python.keepScope value is saved, if one is set, then forced to true for
            // this run.
            bool? curKeepScope = null;
            if (context.Options.TryGet("python.keepScope", out bool oldValue))
            {
              curKeepScope = oldValue;
            }
            context.Options["python.keepScope"] = true;
            // The kind of context picks profiling, debugging or a plain run, so the instance is
            // made in the same mode as the build.
            bool rc = context switch
            {
              ProfileContext pCtx => code.TryProfile(pCtx, out diagnosis),
              DebugContext dCtx => code.TryDebug(dCtx, out diagnosis),
              _ => code.TryRun(context, out diagnosis)
            };

            // The saved keepScope value is put back only if there was one; the output policy is
            // always put back.
            if (curKeepScope is not null)
            {
              context.Options["python.keepScope"] = curKeepScope;
            }
            context.Outputs.ConvertPolicy = origConPolicy;

            // The instance is cached only when the run succeeded and produced the reserved
            // "__gh_scriptinstance__" output. Otherwise a cache with a null instance is stored and
            // the build fails.
            if (rc && context.Outputs.TryGet("__gh_scriptinstance__", out object instance))
            {
              SetInstanceCache(new ScriptInstanceCache(code, instance,
                context.TargetFramework, context.BuildKind));
            }
            else
            {
              SetInstanceCache(new ScriptInstanceCache(code, null,
                context.TargetFramework, context.BuildKind));
              return false;
            }
          }
          else
          {
            // Scripts without an instance still get a cache entry tied to this framework and build
            // kind, with a null instance.
            SetInstanceCache(new ScriptInstanceCache(code, null,
              context.TargetFramework, context.BuildKind));
          }

          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Attemps to find <see langword="print"/> statements,
    /// not IronPython 2.7 and later <see langword="print"/> function calls.
    /// </summary>
    protected static bool TryFindLegacyPrintStatements(Code code,
      out CodeReference reference)
    {
      reference = null;
      // Only Python 2 code is checked; every other language returns false.
      if (LanguageSpec.Python2.Matches(code.Language.Id))
      {
        string text = code.Text;
        var match = s_legacyPrintFinder.Match(text);
        // Matches that land in comments or strings are skipped. The first match with the print
        // group set is a print statement in real code.
        while (match.Success && !match.Groups["print"].Success)
        {
          match = match.NextMatch();
        }
        if (match.Success)
        {
          // When the index cannot be turned into a position, an empty reference is used, and true
          // is still returned.
          if (text.TryGetPosition(match.Index, out var position))
          {
            reference = new CodeReference(code.Uri, position);
          }
          else
          {
            reference = CodeReference.Empty;
          }

          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// The instance cache is dropped before the base cache expires, so a stale instance is not
    /// reused at the next build.
    /// </summary>
    public override void ExpireCache()
    {
      SetInstanceCache(null);
      base.ExpireCache();
    }

    /// <summary>
    /// Python scripts marshal inputs, outputs and GUIDs by default; all other languages have all
    /// three off.
    /// </summary>
    protected void PrepareMarshByLanguage()
    {
      bool autoMarsh = LanguageSpec.Python.Matches(LanguageSpec);
      MarshInputs = autoMarsh;
      MarshOutputs = autoMarsh;
      MarshGuids = autoMarsh;
    }

    /// <summary>
    /// Adds references for the component, IO and scripting assemblies, plus framework-specific
    /// copies when needed. Then it installs the per-language support and instance transformers and
    /// the RunScript specifier.
    /// </summary>
    private static Code PrepareCode(Code code)
    {
      code.References.Add(CompileReference.FromAssembly(typeof(Component)));
      code.References.Add(CompileReference.FromAssembly(typeof(GrasshopperIO.IReader)));

      code.References.Add(CompileReference.FromAssembly(typeof(IScript)));
      code.References.Add(CompileReference.FromAssembly(typeof(IScriptObject)));

      code.References.Add(CompileReference.FromAssembly(typeof(Grasshopper2)));

      // Besides the default references, each assembly also gets a framework-targeted copy added by
      // AddNETFXReference.
      if (PriviZaPlatform.UseNETFrameworkReferences())
      {
        AddNETFXReference(code, typeof(Component));
        AddNETFXReference(code, typeof(GrasshopperIO.IReader));

        AddNETFXReference(code, typeof(IScript));
        AddNETFXReference(code, typeof(IScriptObject));

        AddNETFXReference(code, typeof(Grasshopper2));
      }

      // The automatic transform policy is set to None; the transformers pushed below are what set
      // how the text is rewritten.
      code.Text.TransformPolicy = TextTransformPolicy.None;

      var specifier = code.LanguageSpec;
      if (LanguageSpec.Python.Matches(specifier))
      {
        // The Python set has a support transformer using the looser matcher and a default-group
        // transformer using the strict finder. The specifier maps parameter types, with "Tree" and
        // the list type names marking tree and list access.
        code.Text.Transformers.Support.Push(
          new ScriptInstanceSupportTransformer_Python(
            s_pyInstanceMatcher, PY_INSTANCE_BASE));

        code.Text.Transformers.Push(SourceGroup.Default,
          new ScriptInstanceTransformer_Python(s_pyInstanceFinder,
            PY_INSTANCE_BASE));

        code.Text.Specifiers.Add(
          new ScriptRunMethodSpecifier_Python(s_pyRunFinder, GetPYParamType, GetPYTypeName,
            "Tree",
            new string[] { "List", "IEnumerable", "IList" }
          ));
      }
      else if (LanguageSpec.CSharp.Matches(specifier))
      {
        // The C# set mirrors the Python one, but GetParamType also receives the script's
        // namespaces for type lookup.
        code.Text.Transformers.Support.Push(
          new ScriptInstanceSupportTransformer_CSharp(s_csInstanceMatcher,
            INSTANCE_BASE));

        code.Text.Transformers.Push(SourceGroup.Default,
          new ScriptInstanceTransformer_CSharp(s_csInstanceFinder,
            INSTANCE_BASE));

        code.Text.Specifiers.Add(
          new ScriptRunMethodSpecifier_CSharp(s_csRunFinder, GetParamType,
            "Tree",
            new string[] { "List", "IEnumerable", "IList" }
            ));
      }

      return code;
    }

    /// <summary>
    /// Unlike the Python lookup, a failed lookup returns ParamType.Any.
    /// </summary>
    static ParamType GetParamType(IEnumerable<string> namespaces, string typeName)
    {
      if (!Params.ScriptParam.TryGetParamType(namespaces, typeName, out ParamType pType))
      {
        return ParamType.Any;
      }

      return pType;
    }

    /// <summary>
    /// Adds a reference to the same assembly file inside a subfolder named for the latest .NET
    /// Framework moniker. For example, "dir/Grasshopper2.dll" becomes
    /// "dir/&lt;moniker&gt;/Grasshopper2.dll", registered for that framework only.
    /// </summary>
    protected static void AddNETFXReference(Code code, Type type)
    {
      string location = type.Assembly.Location;
      string assemblyName = Path.GetFileName(location);

      var netfxRef = CompileReference.FromPath(Path.Combine(
        Path.Combine(Path.GetDirectoryName(location),
          TargetFramework.LatestNETFramework.GetMoniker()), assemblyName));

      code.References.Add(netfxRef, TargetFramework.LatestNETFramework);
    }
    #endregion
  }

  /// <summary>
  /// serialization
  /// </summary>
  public partial class Grasshopper2Script
  {
    /// <summary>
    /// Title and Text are written only when non-empty; the language spec and all three flags are
    /// always written.
    /// </summary>
    public bool WriteCode(GrasshopperIO.IWriter writer)
    {
      writer.SetLanguageSpec(nameof(LanguageSpec), LanguageSpec);

      if (!string.IsNullOrEmpty(Title))
      {
        writer.String(nameof(Title), Title);
      }

      if (!string.IsNullOrEmpty(Text))
      {
        // Text is stored as Base64 through StorageCharData; ReadCode decodes it the same way.
        writer.String(nameof(Text), new StorageCharData(Text).ToBase64());
      }

      writer.Boolean(nameof(MarshInputs), MarshInputs);
      writer.Boolean(nameof(MarshOutputs), MarshOutputs);
      writer.Boolean(nameof(MarshGuids), MarshGuids);
      return true;
    }

    /// <summary>
    /// Only the items that are present are read, so missing ones keep their current values.
    /// </summary>
    public bool ReadCode(GrasshopperIO.IReader reader)
    {
      LanguageSpec specifier = null;
      if (reader.TryGetLanguageSpec(nameof(LanguageSpec), ref specifier))
      {
        LanguageSpec = specifier;
      }

      if (reader.HasItem(nameof(Title)))
      {
        Title = reader.String(nameof(Title));
      }

      if (reader.HasItem(nameof(Text)))
      {
        Text = StorageCharData.FromBase64Chars(reader.String(nameof(Text))).Characters;
      }

      // Each flag falls back to its current value when the item is absent.
      MarshInputs = reader.TryRead(nameof(MarshInputs), MarshInputs);
      MarshOutputs = reader.TryRead(nameof(MarshOutputs), MarshOutputs);
      MarshGuids = reader.TryRead(nameof(MarshGuids), MarshGuids);
      return true;
    }

    /// <summary>
    /// Managed state is cleared only when disposing; the base Dispose always runs last.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        SetInstanceCache(null);
        Libraries.Clear();
        References.Clear();
      }

      base.Dispose(disposing);
    }
  }
}
