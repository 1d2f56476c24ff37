using System;
using System.Drawing;


using Rhino.Geometry;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;
using Color = System.Drawing.Color;



namespace Grasshopper2.Types.Conversion
{
    /// <summary>
    /// Represents a multi-step value conversion sequence.
    /// </summary>
    public sealed class ConversionSequence
    {
        #region members

        /// <summary>
        /// Steps run in array order, and the default constructor leaves zero steps.
        /// </summary>
        private readonly dynamic[] _delegates;

        #endregion

        #region constructors

        public ConversionSequence()
        {
            _delegates = new dynamic[0];
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets the input value type that could start this conversion sequence.
        /// </summary>
        public Type Start { get; }

        /// <summary>
        /// Gets the output value type that could finish this conversion sequence.
        /// </summary>
        public Type Finish { get; }

        /// <summary>
        /// Gets the number of steps in this sequence.
        /// </summary>
        public int Count => _delegates.Length;
        #endregion

        #region methods

        /// <summary>
        /// Attempts to convert a source value into an output value.
        /// </summary>
        /// <param name="startValue">Source value.</param>
        /// <param name="endValue">End value.</param>
        /// <param name="message">Message. This is only valid if the merit is merit is worse than Zilch.</param>
        /// <returns>The merit of the conversion.</returns>
        public Merit Convert(object startValue, out object endValue, out string message)
        {
            var result = Merit.Direct;

            var currentValue = startValue;
            message = default;
            for (int i = 0; i < _delegates.Length; i++)
            {
                // Each step reads the value the previous step produced and writes its output back
                // into currentValue for the next one.
                var milestone = _delegates[i](currentValue, out currentValue, out message);
                if (milestone > result) result = milestone;
            }

            endValue = currentValue;
            return result;
        }
        /// <summary>
        /// Attempts to convert a source value into an output value.
        /// </summary>
        /// <param name="startValue">Source value.</param>
        /// <param name="endValue">End value.</param>
        /// <param name="message">Message. This is only valid if the merit is merit is worse than Zilch.</param>
        /// <returns>The merit of the conversion.</returns>
        public Merit Convert<TResult>(object startValue, out TResult endValue, out string message)
        {
            var merit = Convert(startValue, out var endObject, out message);
            
            // A Zilch merit gives a default output without looking at the end object.
            if(merit == Merit.Zilch)
            {
                endValue = default;
                return merit;

            }

            if (endObject is TResult result)
            {
                endValue = result;
                return merit;
            }

            // The end object is not a TResult, yet TResult can hold the Finish type, for example
            // when the end object is null. The output is then default and the merit is kept.
            if(typeof(TResult).IsAssignableFrom(Finish))
            {
                endValue = default;
                return merit;                
            }


            // Reached only when TResult cannot hold the Finish type, so the caller asked for a
            // type this sequence cannot produce.
            throw new ArgumentException($"Conversion sequence ending in '{Naming.Format(Finish)}' was called with a type constraint of '{Naming.Format(typeof(TResult))}'.");
            
        }

        #endregion
    }
}
