/*
 * Gives handlers a read-only file path and lets them set a Caption string in return.
 */
using System;

namespace DocumentationPlatform
{
    public sealed class ExampleCaptionEventArgs : EventArgs
    {
        public ExampleCaptionEventArgs(string filePath) {
            FilePath = filePath;
        }

        public string FilePath { get; }

        public string Caption { get; set; }
    }
}
