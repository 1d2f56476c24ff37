/*
 * Extends the package-add aspect with a tip card, a package spec aspect, a CanAdd flag, the texts
 * the add-package UI shows and a tip-dots toggle.
 */
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;


namespace RhinoCodeEditor.Aspects
{
    public interface IEditorAddPackage : IPackageAddAspect
    {
        IEditorTipCard TipCard { get; }

        IEditorPackageSpec PackageSpecAspect { get; }


        bool CanAdd { get; }

        string AddPackageMessage { get; }

        string AddPackageOptionText { get; }

        string ErrorPackageSpecText { get; }

        string AddButtonText { get; }


        string ShowTipDotsButtonTip { get; }

        bool ShowTipDots { get; set; }
    }
}
