/*
 * Drains the Cocoa event queue without blocking, and exposes Keys.Application, which Eto maps to
 * the platform's main shortcut modifier.
 */
using AppKit;
using Eto.Forms;
using Foundation;

namespace RhinoCodeEditor.Extensions
{
    internal static class FormExtensions
    {
        public static void Update(this NSApplication app)
        {
            var lim0 = NSDate.DistantPast;
            // Because the expiry is DistantPast, NextEvent returns immediately with null once the
            // queue is empty. Passing true dequeues each event before it is sent.
            var next = app.NextEvent(NSEventMask.AnyEvent, lim0, default, true);
            while (next is not null)
            {
                app.SendEvent(next);
                next = app.NextEvent(NSEventMask.AnyEvent, lim0, default, true);
            }
        }

        public static Keys Modifier { get; } = Keys.Application;
    }
}
