/*
 * Declares parsing engines as flags: every value except Text is a single bit, so engines combine
 * with bitwise OR. Immutables and All are such combinations, and All adds Objects, Tuples, Lists
 * and Ranges to Immutables.
 */
using System;

namespace Grasshopper2.Parameters.Special
{
    /// <summary>
    /// Represents a value parsing engine
    /// </summary>
    [Flags]
    public enum Parser
    {
        /// <summary>
        /// Text is zero, so it adds no bit to any combination, and testing for it with HasFlag is
        /// true for every value.
        /// </summary>
        Text = 0,
        Booleans = 1,
        Numbers = 2,
        Functions = 4,
        Angles = 8,
        Times = 16,
        Dates = 32,
        Vectors = 64,
        Points = 128,
        Planes = 256,
        Intervals = 512,
        Guids = 1024,
        Objects = 2048,
        Colours = 32768,
        Gradients = 65536,
        Tuples = 1048576,
        Lists = 2097152,
        Ranges = 4194304,
        Nulls = 8388608,
        Immutables = Booleans | Numbers | Angles | Times | Dates | Vectors | Points | Planes | Intervals | Guids | Colours | Gradients | Nulls | Functions | Text,
        All = Immutables | Objects | Tuples | Lists | Ranges
    }
}
