// Stand-in for the Windows API Code Pack, which no registry here serves: the folder picker
// SettingsVM uses, over Windows Forms' FolderBrowserDialog.
namespace Microsoft.WindowsAPICodePack.Dialogs
{
    using System.Windows.Forms;

    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel,
    }

    public class CommonOpenFileDialog
    {
        /// <summary>
        /// The stand-in only picks folders.
        /// </summary>
        public bool IsFolderPicker { get; set; }

        public string InitialDirectory { get; set; }

        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog { SelectedPath = InitialDirectory })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return CommonFileDialogResult.Cancel;
                }
                FileName = dialog.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }
    }
}
