using System;
using System.Windows;
using GalaSoft.MvvmLight.CommandWpf;
using Microsoft.Win32;

namespace Sdmt.ViewModel
{
    /// <summary>
    /// One way of importing measurements: its description, whether it reads a file or a folder,
    /// and the rule a chosen path must pass.
    /// </summary>
    public class ImportOption
    {
        public string Desc { get; set; }
        public Func<string, bool> IsValidSelection { get; set; } = p => true;
        public bool SelectFile { get; set; }
        public bool IsVisible { get; set; } = true;
    }

    /// <summary>
    /// The import dialog: the four sources (a test folder, a file or folder of the new format, a
    /// legacy VERT folder, a legacy file or folder), the path chosen and its mode. The choice is
    /// written back to ModelView, the caller's model.
    /// </summary>
    public class ImportViewModel : MyViewModelBase
    {
        private string title;
        private ImportOption import1, import2, import3, import4;

        public string Title { get => title; set => Set(ref title, value); }
        public ImportOption Import1 { get => import1; set => Set(ref import1, value); }
        public ImportOption Import2 { get => import2; set => Set(ref import2, value); }
        public ImportOption Import3 { get => import3; set => Set(ref import3, value); }
        public ImportOption Import4 { get => import4; set => Set(ref import4, value); }
        public string ImportFullPath { get; set; }
        public ImportMode Mode { get; set; }
        public ImportViewModel ModelView { get; set; }

        public RelayCommand<Window> Import1Command => new RelayCommand<Window>(w => Choose(w, Import1, ImportMode.NewTest));
        public RelayCommand<Window> Import2Command => new RelayCommand<Window>(w => Choose(w, Import2, ImportMode.NewFile));
        public RelayCommand<Window> Import3Command => new RelayCommand<Window>(w => Choose(w, Import3, ImportMode.OldTest));
        public RelayCommand<Window> Import4Command => new RelayCommand<Window>(w => Choose(w, Import4, ImportMode.OldFile));

        /// <summary>
        /// Asks for the file or folder; a path that passes the option's rule becomes the choice
        /// and closes the dialog, another one is refused with a message.
        /// </summary>
        private void Choose(Window dialog, ImportOption option, ImportMode mode)
        {
            string path = option.SelectFile ? AskFile() : AskFolder();
            if (path == null)
            {
                return;
            }
            if (!option.IsValidSelection(path))
            {
                MessageBox.Show(Properties.Testi.InvalidData, Properties.Testi.Import, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            ImportFullPath = path;
            Mode = mode;
            if (ModelView != null)
            {
                ModelView.ImportFullPath = path;
                ModelView.Mode = mode;
            }
            dialog.DialogResult = true;
        }

        private static string AskFile()
        {
            var dialog = new OpenFileDialog();
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        private static string AskFolder()
        {
            var dialog = new OpenFolderDialog();
            return dialog.ShowDialog() == true ? dialog.FolderName : null;
        }
    }
}
