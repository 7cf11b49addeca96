using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace Sdmt
{
    public class MenuClickEventArgs : EventArgs
    {
        public MenuClickEventArgs(string filepath) { Filepath = filepath; }
        public string Filepath { get; }
    }

    /// <summary>
    /// The menu of the sites opened last, newest first, kept in the user's application data so
    /// it survives a restart. The same list feeds the "Apri sito" drop-down.
    /// </summary>
    public class RecentFileList : Menu
    {
        public const int MaxFiles = 10;

        private static readonly string FileName =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.ApplicationName, "RecentFiles.txt");

        public static ObservableCollection<RecentlyUsedFile> Files { get; } = new ObservableCollection<RecentlyUsedFile>(Load());

        private readonly MenuItem root = new MenuItem { Header = "Siti recenti" };

        public event EventHandler<MenuClickEventArgs> MenuClick;

        public RecentFileList()
        {
            Items.Add(root);
            Refresh();
        }

        private static RecentlyUsedFile[] Load()
        {
            return File.Exists(FileName)
                ? File.ReadAllLines(FileName).Where(x => x.Length > 0).Take(MaxFiles).Select(x => new RecentlyUsedFile { FilePath = x }).ToArray()
                : new RecentlyUsedFile[0];
        }

        /// <summary>
        /// Puts the site first in the list, without repeating it, and saves the list.
        /// </summary>
        public void InsertFile(string filepath)
        {
            foreach (var old in Files.Where(x => string.Equals(x.FilePath, filepath, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                Files.Remove(old);
            }
            Files.Insert(0, new RecentlyUsedFile { FilePath = filepath });
            while (Files.Count > MaxFiles)
            {
                Files.RemoveAt(Files.Count - 1);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            File.WriteAllLines(FileName, Files.Select(x => x.FilePath));
            Refresh();
        }

        private void Refresh()
        {
            root.Items.Clear();
            foreach (RecentlyUsedFile file in Files)
            {
                var item = new MenuItem { Header = file.DisplayPath, ToolTip = file.FilePath };
                item.Click += (s, e) => MenuClick?.Invoke(this, new MenuClickEventArgs(file.FilePath));
                root.Items.Add(item);
            }
        }

        /// <summary>
        /// The path cut to about maxLength characters: its root, "..." and as many of its last
        /// folders and file name as fit. For example "C:\Lavori\2024\Cantiere\Sito\Sito.sdmt"
        /// with 30 gives "C:\...\Cantiere\Sito\Sito.sdmt".
        /// </summary>
        public static string ShortenPathname(string pathname, int maxLength)
        {
            if (string.IsNullOrEmpty(pathname) || pathname.Length <= maxLength)
            {
                return pathname;
            }
            string root = Path.GetPathRoot(pathname);
            string[] parts = pathname.Substring(root.Length).Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string tail = parts[parts.Length - 1];
            for (int i = parts.Length - 2; i >= 0; i--)
            {
                string longer = parts[i] + Path.DirectorySeparatorChar + tail;
                if (root.Length + 4 + longer.Length > maxLength)
                {
                    break;
                }
                tail = longer;
            }
            return root + "..." + Path.DirectorySeparatorChar + tail;
        }
    }
}
