/*
 * Keeps one FParsec ParserCombinator in a static read-only field, built once and shared within the
 * assembly.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using FParsec;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace FParsec.Startup {
  static class Primitives {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly global::FParsec.Primitives.ParserCombinator Parse;
    /// <summary>
    /// Runs once before Parse is first read, so every caller gets the same instance.
    /// </summary>
    static Primitives() {
      Parse = new global::FParsec.Primitives.ParserCombinator();
    }
  }
}
