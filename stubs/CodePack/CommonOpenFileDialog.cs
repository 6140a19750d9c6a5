// Stand-in for the Windows API Code Pack's folder picker (not served by the NuGet registry here).
// Only the members SelectDlg_Folder uses; the folder is picked through the Windows Forms folder dialog.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult { None, Ok, Cancel }

    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }
        public bool Multiselect { get; set; }
        public string Title { get; set; } = "";
        public string InitialDirectory { get; set; } = "";
        public string DefaultFileName { get; set; } = "";
        public string FileName { get; private set; } = "";

        public CommonFileDialogResult ShowDialog()
        {
            using (var dlg = new FolderBrowserDialog())
            {
                dlg.Description = Title;
                dlg.SelectedPath = System.IO.Path.Combine(InitialDirectory, DefaultFileName);
                if (dlg.ShowDialog() != DialogResult.OK) { return CommonFileDialogResult.Cancel; }
                FileName = dlg.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }
    }
}
