using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Prose;


namespace Grasshopper.Types.Conversion
{
    /// <summary>
    /// A repository of conversion delegates.
    /// </summary>
    public abstract class ConversionRepository
    {
        internal const double ZeroTolerance = 1e-16;

        /// <summary>
        /// A collection of formattable conversion messages held onto by this repository.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static IEnumerable<string> Messages { get { return _messages; } }

        /// <summary>
        /// A collection of formattable conversion messages.
        /// </summary>
        private static readonly ConcurrentBag<string> _messages = new ConcurrentBag<string>();

        /// <summary>
        /// Formats a conversion message.
        /// </summary>
        /// <param name="typeFrom">The type being converted.</param>
        /// <param name="typeTo">The type being converted to.</param>
        /// <param name="message">The message.</param>
        /// <returns>The formated message.</returns>
        protected static string FormatMessage(string typeFrom, string typeTo, string message)
        {
            // A null message throws here, so callers must pass text.
            message = message.Trim();
            if (message.Length == 0)
                message = "Undefined conversion.";

            // Safe because an empty message was replaced with the default text above, so there is
            // always a first character.
            char first = message[0];
            if (char.IsLower(first))
            {
                message = char.ToUpperInvariant(first) + message.Substring(1);
            }

            // For example, "Double", "Integer" and "involves rounding." give "Double → Integer.
            // Involves rounding."
            string result = typeFrom + " → " + typeTo + ". " + message;
            // Every formatted message is kept in a static, thread-safe bag shared by all
            // repositories, and duplicates are kept too.
            _messages.Add(result);
            return result;
        }

        #region Messages
        //--MESSAGES--------------------------------------------------------------------------------------//

        /// <summary>
        /// Generates a conversion ambiguity warning using the default words.
        /// </summary>
        protected static string ToleranceAmbiguity()
        {
            return ToleranceAmbiguity("near");
        }
        /// <summary>
        /// Generates a conversion ambiguity warning.
        /// </summary>
        /// <param name="signifier">The word that calls out the vagaries in decision making.</param>
        protected static string ToleranceAmbiguity(string signifier)
        {
            return $"This involves ambiguity since \"{signifier}\" is arbitrary.";
        }

        /// <summary>
        /// Generates a rounding warning using the default words.
        /// </summary>
        protected static string RoundingWarning()
        {
            return RoundingWarning("considerable");
        }
        /// <summary>
        /// Generates a rounding warning.
        /// </summary>
        /// <param name="adjective">The word that describes the amount of rounding lost.</param>
        protected static string RoundingWarning(string adjective)
        {
            // Prose picks the article that matches the adjective, so the sentence reads correctly
            // for any word passed in.
            string article = Prose.DefaultArticle(adjective);
            return $"This involves {article} {adjective} amount of rounding.";
        }

        /// <summary>
        /// Generates a NaN warning using the default words.
        /// </summary>
        protected static string NaNWarning()
        {
            return "Value is not a valid number.";
        }

        /// <summary>
        /// Generates an infinity warning using the default words.
        /// </summary>
        protected static string InfinityWarning()
        {
            return InfinityWarning("64-bit number");
        }
        /// <summary>
        /// Generates an infinity warning.
        /// </summary>
        /// <param name="typeName">The formal name of the type being overflowed.</param>
        protected static string InfinityWarning(string typeName)
        {
            return $"Value is too big for a {typeName}.";
        }

        /// <summary>
        /// Generates an overflow warning using the default words.
        /// </summary>
        protected static string OverflowWarning()
        {
            return OverflowWarning("32-bit integer");
        }
        /// <summary>
        /// Generates an overflow warning.
        /// </summary>
        /// <param name="typeName">The formal name of the type being overflowed.</param>
        protected static string OverflowWarning(string typeName)
        {
            return $"Value is too big for a {typeName}.";
        }
        #endregion


        // While it looks like we can abstract this a bit, doing so would lead to
        // seperate namespaces for each conversion type, which is too annoying for the user.

        // While it also looks like we can use Generics (something like ConversionDelegate<TFrom, TTo> here),
        // we eventually need to convert these delegates down to their Type definitions, anyway.

        // The *Delegate naming convention is optional, it's just an easy way to organize a repository.

        
        static readonly Type _refStringType = typeof(string).MakeByRefType();


        internal int RegisterAllDelegates()
        {
            var result = 0;
            // Only static methods are returned, both public and non-public. Without
            // FlattenHierarchy, static methods declared on base classes are not included.
            var methods = GetType().GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

            foreach (MethodInfo method in methods)
            {
                // Methods that do not match the conversion signature are skipped without any
                // error.
                if (!IsValidConversionMethod(method)) continue;
                bool success = RegisterConversionMethod(method);
                // Only registrations that succeed are counted, so the return value can be lower
                // than the number of valid methods.
                if (success)
                    result++;
            }

            return result;
        }

        /// <summary>
        /// The accepted shape is "Merit M(TFrom value, out TTo result, out string message)".
        /// </summary>
        static bool IsValidConversionMethod(MethodInfo method)
        {
            // Verify return type of Merit
            Type retType = method.ReturnType;
            if (retType != typeof(Merit))
                return false;

            // Verify argument [0] is instance, [2] is Info
            ParameterInfo[] args = method.GetParameters();
            if (args.Length != 3)
                return false;

            ParameterInfo curArg = args[0];
            // Only out is rejected for the first argument, so a ref parameter still passes this
            // check.
            if (curArg.IsOut)
                return false;

            curArg = args[1];
            if (!curArg.IsOut)
                return false;

            // Verify argument [2] layout
            curArg = args[2];
            if (!curArg.IsOut)
                return false;
            // Reflection reports an out string parameter as the by-ref type string&, so the check
            // compares against that.
            if (curArg.ParameterType != _refStringType)
                return false;

            return true;
        }
        static bool RegisterConversionMethod(MethodInfo method)
        {
            // Parse types
            ParameterInfo[] args = method.GetParameters();
            Type argStart = args[0].ParameterType;
            Type argFinish = args[1].ParameterType;
            // The out parameter's type is by-ref, so its element type is the actual target type
            // that gets registered.
            if (argFinish.HasElementType)
                argFinish = argFinish.GetElementType();
            if (argFinish == null)
                return false;

            // Register delegate
            return ConversionServer.AddConversionDelegate(argStart, argFinish, method);
        }
    }
}
