using System;
using System.Diagnostics.CodeAnalysis;
using Prose;


// ReSharper disable CheckNamespace
namespace Grasshopper.Types.Conversion
{
    /// <summary>
    /// A sequence of delegates is a chain of conversion delegates.
    /// </summary>
    public sealed class ConversionSequence
    {
        /// <summary>
        /// The list of delegates for this sequence.
        /// </summary>
        private readonly object[] _delegates;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConversionSequence"/> class.
        /// </summary>
        public ConversionSequence() { _delegates = new object[0]; }

        /// <summary>
        /// Gets the type of the start of the sequence.
        /// </summary>
        /// <value>
        /// The start type.
        /// </value>
        public Type Start { get; }
        /// <summary>
        /// Gets the type of the end of the sequence.
        /// </summary>
        /// <value>
        /// The type of the end.
        /// </value>
        public Type Finish { get; }

        /// <summary>
        /// Gets the conversion steps count.
        /// </summary>
        /// <value>
        /// The number of steps within this sequence.
        /// </value>
        public int Count { get { return _delegates.Length; } }

        /// <summary>
        /// Performs the conversion.
        /// </summary>
        /// <param name="startValue">The start value. This should be of the same type specified by <see cref="Start"/>.</param>
        /// <param name="endValue">When this method returns, contains the <see cref="Finish" /> value of the converted type.</param>
        /// <param name="message">When this method returns, contains a log message to help with error checking.</param>
        /// <returns>A merit describing how perfect the conversion was.</returns>
        [SuppressMessage("ReSharper", "RedundantCheckBeforeAssignment")]
        public Merit Convert(object startValue, out object endValue, out string message)
        {
            // Direct is the starting rating, so an empty chain with no steps never lowers it.
            Merit merit = Merit.Direct;
            object currentValue = startValue;
            dynamic currentMerit;
            message = null;

            for (int i = 0; i < _delegates.Length; i++)
            {
                dynamic op = _delegates[i];
                // Each step is invoked dynamically, so its out value becomes the input of the next
                // step and its message overwrites the previous one.
                currentMerit = op(currentValue, out currentValue, out message);

                // Keeps the numerically largest Merit seen across all steps, starting from Direct,
                // so one low-rated step sets the rating of the whole chain.
                if ((int)currentMerit > (int)merit)
                  merit = (Merit)currentMerit;
            }

            endValue = currentValue;
            return merit;
        }

        /// <summary>
        /// Performs the conversion.
        /// </summary>
        /// <typeparam name="TResult">Type to convert value to. This value SHOULD be assignable to <see cref="Finish"/>.</typeparam>
        /// <param name="startValue">The start value. This should be of the same type specified by <see cref="Start" />.</param>
        /// <param name="endValue">When this method returns, contains the <see cref="Finish" /> value of the converted type.</param>
        /// <param name="message">When this method returns, contains a log message to help with error checking.</param>
        /// <returns>A merit describing how perfect the conversion was.</returns>
        /// <exception cref="System.ArgumentException">Conversion sequence ending in ' ' was called with a type constraint of ' '.</exception>
        [SuppressMessage("ReSharper", "RedundantCheckBeforeAssignment")]
        public Merit Convert<TResult>(object startValue, out TResult endValue, out string message)
        {
            dynamic endAttempt, endResult;
            // The result is dynamic, so the comparison with Merit.Zilch below is resolved at run
            // time.
            endAttempt = Convert(startValue, out endResult, out message);
            // A Zilch rating means the conversion did not happen, so the default of TResult is
            // returned instead of any partial value.
            if (endAttempt == Merit.Zilch)
            {
                endValue = default(TResult);
                return endAttempt;
            }

            // A null result fails this test even when TResult is a reference type, so null falls
            // through to the checks below.
            if (endResult is TResult)
            {
                // Great success!
                endValue = (TResult)endResult;
                return endAttempt;
            }

          // Reached when the value is not a TResult even though Finish claims it can be assigned
          // to one; the rating is still passed back to the caller.
          if (typeof(TResult).IsAssignableFrom(Finish))
          {
            // We should never reach this line. If we do, our
            // conversion server is wrong about what types it
            // is able to convert to.
            endValue = default(TResult);
            return endAttempt;
          }

            // Our conversion server got the wrong type back from the conversion sequence.
            throw new ArgumentException(
              "Conversion sequence ending in '" + Naming.Format(Finish, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower) + "' " +
              "was called with a type constraint of '" + Naming.Format(typeof(TResult), GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower) + "'.");
        }
    }
}
