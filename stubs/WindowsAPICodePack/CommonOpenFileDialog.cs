// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog (Windows API Code
// Pack), with the members WebBkAccess's SelectExportForm calls (it picks folders only). The work
// is done by WinForms' FolderBrowserDialog.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public class CommonOpenFileDialog : IDisposable
    {
        private FolderBrowserDialog dialog;

        public string Title { get; set; }

        public string InitialDirectory { get; set; }

        /// <summary>Set to true by SelectExportForm, its one caller: a folder is picked.</summary>
        public bool IsFolderPicker { get; set; }

        /// <summary>The folder picked by the last ShowDialog.</summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            dialog?.Dispose();
            dialog = new FolderBrowserDialog { Description = Title, SelectedPath = InitialDirectory };
            if (dialog.ShowDialog() != DialogResult.OK)
                return CommonFileDialogResult.Cancel;
            FileName = dialog.SelectedPath;
            return CommonFileDialogResult.Ok;
        }

        public void Dispose()
        {
            dialog?.Dispose();
        }
    }
}
