// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog (Windows API Code
// Pack), with the members WebBkAccess's SelectExportForm calls. The work is done by WinForms'
// FolderBrowserDialog (folder-picker mode) or OpenFileDialog.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public class CommonOpenFileDialog : IDisposable
    {
        private CommonDialog dialog;

        public string Title { get; set; }

        public string InitialDirectory { get; set; }

        /// <summary>true: a folder is picked instead of a file.</summary>
        public bool IsFolderPicker { get; set; }

        /// <summary>The path picked by the last ShowDialog.</summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            dialog?.Dispose();
            if (IsFolderPicker)
            {
                var folderDialog = new FolderBrowserDialog { Description = Title, SelectedPath = InitialDirectory };
                dialog = folderDialog;
                if (folderDialog.ShowDialog() != DialogResult.OK)
                    return CommonFileDialogResult.Cancel;
                FileName = folderDialog.SelectedPath;
            }
            else
            {
                var fileDialog = new OpenFileDialog { Title = Title, InitialDirectory = InitialDirectory };
                dialog = fileDialog;
                if (fileDialog.ShowDialog() != DialogResult.OK)
                    return CommonFileDialogResult.Cancel;
                FileName = fileDialog.FileName;
            }
            return CommonFileDialogResult.Ok;
        }

        public void Dispose()
        {
            dialog?.Dispose();
        }
    }
}
