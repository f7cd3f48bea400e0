// Stand-in for the engine's helper library (BelveNex.Utilities.v10.Filter): lists the files and
// folders that a source path, its masks and the filter rules select.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace BelveNex.Utilities.v10.Filter
{
    public class FilterConstruct
    {
        /// <summary>A folder, a mask, a file, or "folder\mask|mask|..." (later masks apply to the first one's folder).</summary>
        public string Source { get; set; }
        public bool MatchCase { get; set; } = true;
        /// <summary>Names to leave out: piped wildcard masks, or a regular expression when RegularExpression is set.</summary>
        public string ExcludeMask { get; set; }
        public bool RegularExpression { get; set; }
        public bool IsOlder { get; set; }
        public DateTime OlderDateTime { get; set; }
        public bool IsNewer { get; set; }
        public DateTime NewerDateTime { get; set; }
        public bool SubFolder { get; set; }
        /// <summary>Attribute rules: 0 = any, 1 = must be set, 2 = must be clear.</summary>
        public int Readonly { get; set; }
        public int Archive { get; set; }
        public int System { get; set; }
        public int Hidden { get; set; }
        public int Compressed { get; set; }
        public int Encrypted { get; set; }
        public bool IgnoreFileAttributes { get; set; }
        public bool BothFileandFolder { get; set; }
        public bool OnlyFolders { get; set; }
    }

    public class FileFilter
    {
        /// <summary>When set, finding nothing is an error instead of an empty list.</summary>
        public bool StopExecution { get; set; }

        /// <summary>Full paths of the matching files (and folders with BothFileandFolder or OnlyFolders).</summary>
        public List<string> GetFileList(FilterConstruct filter)
        {
            string[] parts = filter.Source.Split('|');
            bool isFolder = Directory.Exists(parts[0]);
            string folder = isFolder ? parts[0] : Path.GetDirectoryName(parts[0]);
            var masks = parts.Skip(1).ToList();
            if (!isFolder || masks.Count == 0)
                masks.Insert(0, isFolder ? "*" : Path.GetFileName(parts[0]));
            return List(filter, folder, masks, !filter.OnlyFolders, filter.BothFileandFolder || filter.OnlyFolders);
        }

        /// <summary>
        /// Full paths of the matching folders: the last segment of the source is the mask, so an
        /// existing folder lists itself. Nested folders come before their parents.
        /// </summary>
        public List<string> GetOnlyFoldersList(FilterConstruct filter)
        {
            string[] parts = filter.Source.Split('|');
            var masks = parts.Skip(1).ToList();
            masks.Insert(0, Path.GetFileName(parts[0]));
            return List(filter, Path.GetDirectoryName(parts[0]), masks, false, true);
        }

        private List<string> List(FilterConstruct filter, string folder, List<string> masks, bool files, bool folders)
        {
            if (string.IsNullOrEmpty(folder))
                folder = Environment.CurrentDirectory;
            var include = masks.Select(m => string.IsNullOrEmpty(m) ? "*" : m).Select(m => Wildcard(m, filter.MatchCase)).ToList();
            Regex exclude = null;
            if (!string.IsNullOrEmpty(filter.ExcludeMask))
            {
                exclude = filter.RegularExpression
                    ? new Regex(filter.ExcludeMask, filter.MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase)
                    : new Regex(string.Join("|", filter.ExcludeMask.Split('|').Select(m => Wildcard(m, true).ToString())),
                        filter.MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
            }

            var result = new List<string>();
            if (Directory.Exists(folder))
                Walk(filter, folder, include, exclude, files, folders, result);
            if (StopExecution && result.Count == 0)
                throw new FileNotFoundException("Nothing matches " + filter.Source);
            return result;
        }

        private static void Walk(FilterConstruct filter, string folder, List<Regex> include, Regex exclude,
            bool files, bool folders, List<string> result)
        {
            if (files)
            {
                foreach (string file in Directory.GetFiles(folder))
                {
                    if (Selected(filter, new FileInfo(file), include, exclude))
                        result.Add(Path.Combine(folder, Path.GetFileName(file)));
                }
            }
            foreach (string sub in Directory.GetDirectories(folder))
            {
                string path = Path.Combine(folder, Path.GetFileName(sub));
                if (filter.SubFolder)
                    Walk(filter, path, include, exclude, files, folders, result);
                if (folders && Selected(filter, new DirectoryInfo(sub), include, exclude))
                    result.Add(path);
            }
        }

        private static bool Selected(FilterConstruct filter, FileSystemInfo item, List<Regex> include, Regex exclude)
        {
            if (!include.Any(m => m.IsMatch(item.Name)) || (exclude != null && exclude.IsMatch(item.Name)))
                return false;
            if (filter.IsOlder && item.LastWriteTime > filter.OlderDateTime)
                return false;
            if (filter.IsNewer && item.LastWriteTime <= filter.NewerDateTime)
                return false;
            if (filter.IgnoreFileAttributes)
                return true;
            FileAttributes attributes = item.Attributes;
            return Has(attributes, FileAttributes.ReadOnly, filter.Readonly)
                && Has(attributes, FileAttributes.Archive, filter.Archive)
                && Has(attributes, FileAttributes.System, filter.System)
                && Has(attributes, FileAttributes.Hidden, filter.Hidden)
                && Has(attributes, FileAttributes.Compressed, filter.Compressed)
                && Has(attributes, FileAttributes.Encrypted, filter.Encrypted);
        }

        private static bool Has(FileAttributes attributes, FileAttributes attribute, int rule)
        {
            bool set = (attributes & attribute) == attribute;
            return rule == 0 || (rule == 1 && set) || (rule == 2 && !set);
        }

        /// <summary>A whole-name matcher for a mask with * and ?; "*.*" matches names without a dot too.</summary>
        private static Regex Wildcard(string mask, bool matchCase)
        {
            if (mask == "*.*")
                mask = "*";
            string pattern = "^" + Regex.Escape(mask).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return new Regex(pattern, matchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
        }
    }
}

namespace BelveNex.Utilities.v11.Filter
{
    public class FilterConstruct : v10.Filter.FilterConstruct
    {
    }

    public class FileFilter : v10.Filter.FileFilter
    {
    }
}
