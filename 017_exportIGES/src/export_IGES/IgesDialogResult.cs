/*
 * Defines numbered results: success, cancel, and four values that each name a dialog to show.
 */
namespace export_IGES
{
    public enum IgesDialogResult
    {
        Success = 0,
        Cancel = 1,
        ShowSimpleDialog = 2,
        ShowDetailedDialog = 3,
        ShowEditTypesDialog = 4,
        ShowEditTypeDetailsDialog = 5,
    }
}
