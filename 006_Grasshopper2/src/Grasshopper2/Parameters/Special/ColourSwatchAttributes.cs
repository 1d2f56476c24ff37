/*
 * Draws and edits the hosted control of a colour swatch parameter. The picker dialog, the
 * double-click inline text editor and the drawing routine all read or write the owner's Colour,
 * Palette and Discrete. Colour edits go through SetColour with immediate set to false, so
 * solutions are expired with a delay rather than started at once. The palette used to name colours
 * is cached by palette name and rebuilt only when the owner's palette changes.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using Grasshopper2.UI.ColourPicker;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Skinning;
using Grasshopper2.Undo;
using Rhino.DocObjects;

namespace Grasshopper2.Parameters.Special
{
    public sealed class ColourSwatchAttributes : UserInputAttributes<ColourSwatchObject>, ISolutionPriority
    {
        #region fields

        /// <summary>
        /// Compared with Owner.Palette on every draw to decide whether the cached palette must be
        /// rebuilt.
        /// </summary>
        private string? _cachedPaletteName;
        private NamedPalette? _cachedPalette;
        #endregion

        #region creators

        public ColourSwatchAttributes(ColourSwatchObject owner)
          : base(owner, 1)
        {
        }
        #endregion

        #region methods

        #region UI control

        /// <summary>
        /// Opens the picker with the current colour, palette and display mode; its callback copies
        /// the chosen palette, display mode and colour back onto the owner.
        /// </summary>
        protected override void ShowUi()
        {
            var col = Owner.Colour;
            _ = col.Space;
            var name = Owner.Palette;
            var display = Owner.Discrete;
            ColourPickerControl.Show(col, PickerLayout.Maximum, name, display, picker =>
            {
                Owner.Palette = picker.PaletteName;
                Owner.Discrete = picker.DisplayDiscrete;
                Owner.SetColour(picker.CurrentColour, false);
            });
        }

        /// <summary>
        /// Returns Ignored when there is no editor canvas. The undo snapshot is taken before any
        /// edit, so undo restores the colour from before editing began.
        /// </summary>
        protected override Response HostMouseDoubleClick(ResponseMouseArgs e)
        {
            var canvas = Editor.Instance?.Canvas;
            if (canvas == null)
                return Response.Ignored;

            var originalColour = Owner.Colour;
            var undoSnapshot = new ColourSwatchObject.ColourSwatchUndoAction(Owner);
            var undoRecorded = false;
            var initialText = originalColour.ToString();

            canvas.ShowInlineEditor(Stack[3],
              initialText,
              (text) =>
              {
                  // Each text change is parsed and applied live when it parses and differs from
                  // the current colour; the result is returned in both cases so the editor
                  // receives success or failure.
                  var result = Interpret.Colour(Fragments.Create(text, Fragmentation.Default), true);
                  if (result.Success)
                  {
                      var parsed = result.Value;
                      if (!ReferenceEquals(Owner.Colour, parsed) && Owner.Colour != parsed)
                      {
                          Owner.SetColour(parsed, false);
                          // Only the first real change adds an undo record, so one edit session
                          // yields a single undo step.
                          if (!undoRecorded)
                          {
                              Owner.AddUndoRecord(new VerbNoun("Edit", "Swatch"), undoSnapshot);
                              undoRecorded = true;
                          }
                      }
                  }
                  return result;
              },
              () =>
              {
                  // The second callback puts the original colour back if it has changed.
                  if (Owner.Colour != originalColour)
                      Owner.SetColour(originalColour, false);
              });

            return Response.Handled;
        }


        protected override void DrawHostedControl(Context context, Skin skin, RectangleF bounds)
        {
            // ImpliedPalette may return null. The name is still cached in that case, so it is not
            // retried until the palette name changes.
            if (!string.Equals(_cachedPaletteName, Owner.Palette))
            {
                _cachedPalette = NamedPalette.ImpliedPalette(Owner.Palette);
                _cachedPaletteName = Owner.Palette;
            }
            _cachedPalette ??= NamedPalette.StandardCorePalette;

            var colour = Owner.Colour.ToEto();
            context.Graphics.FillRectangle(colour, bounds);

            // The saved state and the ResetClip keep the clip from leaking into later drawing.
            using (context.Graphics.SaveTransformState())
            {
                context.Graphics.SetClip(bounds);

                var name = _cachedPalette.Describe(colour, out var details);
                var font = skin.Shape.FontWord;
                // Text colour is contrasted against the swatch so it stays readable. The details
                // are drawn at 30% alpha on the right and the name in bold near the centre.
                var detailColour = colour.Contrast(0.8f);
                context.Graphics.DrawAnchoredText(font, detailColour.WithA(0.3f), details,
                  TextAnchor.CentreRight, bounds.MiddleRight.Move(-2, 0));

                context.Graphics.DrawAnchoredText(font.ToggleBold(), detailColour, name,
                    TextAnchor.CentreMiddle, bounds.Center.Move(-10, 0));

                context.Graphics.ResetClip();
            }
        }

        #endregion  UI control

        #endregion methods
    }
}
