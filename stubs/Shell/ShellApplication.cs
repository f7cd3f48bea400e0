// Stand-in for the Windows Shell (Shell.Application): a folder's detail columns, computed from the
// real file. Found by its ProgId where COM is not there to create the real one.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace Shell32
{
    [ProgId("Shell.Application")]
    public class ShellApplication : IShellDispatch
    {
        public Folder NameSpace(object vDir)
        {
            return new ShellFolder(Convert.ToString(vDir, CultureInfo.InvariantCulture));
        }
    }

    public class ShellFolder : Folder
    {
        /// <summary>
        /// This stub has only nine columns, while the Windows Shell offers many more. Any index
        /// past 8 gives an empty string here.
        /// </summary>
        private static readonly string[] Columns =
            { "Name", "Size", "Item type", "Date modified", "Date created", "Date accessed", "Attributes", "Folder path", "Path" };

        private readonly string path;

        public ShellFolder(string path)
        {
            this.path = path;
        }

        public FolderItem ParseName(string bName)
        {
            string item = Path.Combine(path, bName);
            return System.IO.File.Exists(item) || Directory.Exists(item) ? new ShellFolderItem(item) : null;
        }

        /// <summary>The column's name when vItem is null, else the item's value in that column; empty past the last column.</summary>
        public string GetDetailsOf(object vItem, int iColumn)
        {
            if (iColumn < 0 || iColumn >= Columns.Length)
                return string.Empty;
            var item = vItem as ShellFolderItem;
            if (item == null)
                return Columns[iColumn];
            FileSystemInfo info = Directory.Exists(item.Path) ? (FileSystemInfo)new DirectoryInfo(item.Path) : new FileInfo(item.Path);
            var file = info as FileInfo;
            switch (iColumn)
            {
                case 0: return info.Name;
                // The stub returns the byte count as a bare number. The Windows Shell formats Size
                // for display, for example in KB.
                case 1: return file == null ? string.Empty : file.Length.ToString(CultureInfo.CurrentCulture);
                case 2: return file == null ? "File folder" : file.Extension.Length > 1 ? file.Extension.Substring(1).ToUpperInvariant() + " File" : "File";
                case 3: return info.LastWriteTime.ToString("g", CultureInfo.CurrentCulture);
                case 4: return info.CreationTime.ToString("g", CultureInfo.CurrentCulture);
                case 5: return info.LastAccessTime.ToString("g", CultureInfo.CurrentCulture);
                case 6: return Letters(info.Attributes);
                case 7: return System.IO.Path.GetDirectoryName(info.FullName);
                default: return info.FullName;
            }
        }

        private static string Letters(FileAttributes attributes)
        {
            return ((attributes & FileAttributes.ReadOnly) != 0 ? "R" : string.Empty)
                + ((attributes & FileAttributes.Hidden) != 0 ? "H" : string.Empty)
                + ((attributes & FileAttributes.System) != 0 ? "S" : string.Empty)
                + ((attributes & FileAttributes.Archive) != 0 ? "A" : string.Empty)
                + ((attributes & FileAttributes.Directory) != 0 ? "D" : string.Empty);
        }
    }

    public class ShellFolderItem : FolderItem
    {
        public ShellFolderItem(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
