/*
 * Native entry point: turns the optional argument pointer into a string, empty when the pointer is
 * zero, and passes it to DotNetInitialization.Start.
 */
using System;
using System.Runtime.InteropServices;

namespace dotnetstart
{
    class Program
    {
        public static void Main(string[] args) { }

        public static int Start(IntPtr arg, int argLength)
        {
            string arguments = string.Empty;
            if(arg != IntPtr.Zero)
            {
                arguments = Marshal.PtrToStringAuto(arg);
            }

            return DotNetInitialization.Start(arguments);
        }
    }
}
