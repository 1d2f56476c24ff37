/*
 * Exception subclass that only forwards a message to the base constructor.
 */
using System;

namespace Grasshopper.Geometry.Clipper
{
    public class ClipperException : Exception
    {
        public ClipperException(string message) : base(message)
        { }
    }
}
