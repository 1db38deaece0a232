// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult (Windows API Code
// Pack): what CommonOpenFileDialog.ShowDialog returns.
namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok = 1,
        Cancel = 2,
    }
}
