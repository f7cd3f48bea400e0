/*
 * Creates, unpacks and tests zip archives with SharpZipLib, driven by one TypeConfig. For
 * compress, fileList holds the files to pack; for decompress and Verify it holds the archives.
 * compress either updates an existing archive in place (append) or writes a new one through a
 * stream. Mask turns the pipe-separated wildcard list into one regex that excludes by file name in
 * both directions. Long loops check runtime.IsTaskAborting and throw AmAbortException so the step
 * stops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Constructs;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.File;
using ICSharpCode.SharpZipLib.Zip;

namespace BelveNex.Plugins.File.Core
{
    /// <summary>Creates, extracts and tests zip archives for the compression steps.</summary>
    public class CompClient
    {
        public void compress(TypeConfig config, ActivityRuntime runtime)
        {
            // An existing archive with neither append nor overwrite set is an error. With
            // overwrite and no append, the else branch writes the archive again from scratch.
            bool exists = System.IO.File.Exists(config.archivefile);
            if (exists && !config.bappend && !config.boverwrite)
                throw new ActivityException(FileError.FileAlreadyExist, R.ErrorFileAlreadyExist_f, config.archivefile);
            Regex excluded = Mask(config.mask);
            // With mask "*.tmp|*.bak", files with those extensions are left out; without a mask
            // every listed file is packed.
            var files = config.fileList.Where(f => excluded == null || !excluded.IsMatch(Path.GetFileName(f))).ToList();

            if (exists && config.bappend)
            {
                using (var zip = new ZipFile(config.archivefile))
                {
                    zip.Password = config.password;
                    zip.BeginUpdate();
                    foreach (string file in files)
                    {
                        string name = EntryName(config, file);
                        ZipEntry existing = zip.GetEntry(name);
                        // With bnewer, a file is skipped only when its entry already exists and
                        // the file is not newer than that entry's time.
                        if (config.bnewer && existing != null && System.IO.File.GetLastWriteTime(file) <= existing.DateTime)
                            continue;
                        Packing(runtime, file);
                        zip.Add(file, name);
                    }
                    // The update collects every Add and writes them into the archive only here.
                    zip.CommitUpdate();
                }
            }
            else
            {
                // The archive's folder is created first. GetFullPath gives a bare file name the
                // current folder, so GetDirectoryName is never empty.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(config.archivefile)));
                using (var zip = new ZipOutputStream(System.IO.File.Create(config.archivefile)))
                {
                    zip.SetLevel(config.complvl);
                    zip.Password = config.password;
                    foreach (string file in files)
                    {
                        Packing(runtime, file);
                        // Entry times are the files' write times, which a later append with bnewer
                        // compares against.
                        zip.PutNextEntry(new ZipEntry(EntryName(config, file)) { DateTime = System.IO.File.GetLastWriteTime(file) });
                        using (var input = System.IO.File.OpenRead(file))
                            input.CopyTo(zip);
                    }
                }
            }

            // Clears the Archive attribute on every file that passed the mask, including files
            // that bnewer skipped during an append.
            if (config.bArchiveAttributeOff)
            {
                foreach (string file in files)
                    System.IO.File.SetAttributes(file, System.IO.File.GetAttributes(file) & ~FileAttributes.Archive);
            }
        }

        public void decompress(TypeConfig config, ActivityRuntime runtime)
        {
            // Trailing separators are trimmed before entry paths are combined with the
            // destination.
            string destination = config.destination.TrimEnd('\\', '/');
            Regex excluded = Mask(config.mask);
            foreach (string archive in config.fileList)
            {
                using (var zip = new ZipFile(archive))
                {
                    // An empty password is passed as null, meaning the archive has none.
                    zip.Password = string.IsNullOrEmpty(config.password) ? null : config.password;
                    foreach (ZipEntry entry in zip)
                    {
                        if (runtime.IsTaskAborting)
                            throw new AmAbortException();
                        // Backslashes in entry names become slashes so the folder part of the name
                        // is recognised.
                        string name = entry.Name.Replace('\\', '/');
                        // Folder entries are skipped, and the mask is matched against the entry's
                        // file name only.
                        if (!entry.IsFile || (excluded != null && excluded.IsMatch(Path.GetFileName(name))))
                            continue;
                        // With bfolderstruct the entry's folders are recreated under destination;
                        // without it, all files land flat in destination.
                        string target = Path.Combine(destination, config.bfolderstruct ? name : Path.GetFileName(name));
                        // An existing file without overwrite is logged and skipped rather than
                        // failing the step.
                        if (System.IO.File.Exists(target) && !config.boverwrite)
                        {
                            runtime.Log(R.ErrorFileAlreadyExist_f, target);
                            continue;
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        using (Stream input = zip.GetInputStream(entry))
                        using (Stream output = System.IO.File.Create(target))
                            input.CopyTo(output);
                    }
                }
            }
        }

        /// <summary>Tests every archive of the list, with its data; one result per archive, and false for a path that matched none.</summary>
        public Dictionary<string, bool> Verify(TypeConfig config, ActivityRuntime runtime)
        {
            // TestArchive(true) also checks the stored data. Any exception, such as a missing file
            // or a wrong password, records false for that archive.
            var results = new Dictionary<string, bool>();
            foreach (string archive in config.fileList)
            {
                if (runtime.IsTaskAborting)
                    throw new AmAbortException();
                try
                {
                    using (var zip = new ZipFile(archive))
                    {
                        zip.Password = config.password;
                        results[archive] = zip.TestArchive(true);
                    }
                }
                catch (Exception)
                {
                    results[archive] = false;
                }
            }
            // With an empty fileList the result still holds one entry: archivefile, marked false.
            if (results.Count == 0)
                results[config.archivefile] = false;
            return results;
        }

        /// <summary>
        /// Checks for an abort and logs the file name before each file goes into the archive.
        /// </summary>
        private static void Packing(ActivityRuntime runtime, string file)
        {
            if (runtime.IsTaskAborting)
                throw new AmAbortException();
            runtime.Log(file);
        }

        private static string EntryName(TypeConfig config, string file)
        {
            // Example: relativePath "C:\data" and file "C:\data\sub\a.txt" with bfolderstruct give
            // entry "sub/a.txt". Without bfolderstruct, or for a file outside relativePath, the
            // entry is "a.txt".
            string root = config.relativePath?.Replace('\\', Path.DirectorySeparatorChar);
            if (config.bfolderstruct && !string.IsNullOrEmpty(root) && file.StartsWith(root))
                return file.Substring(root.Length).Replace('\\', '/').TrimStart('/');
            return Path.GetFileName(file);
        }

        private static Regex Mask(string mask)
        {
            if (string.IsNullOrEmpty(mask))
                return null;
            // Each part is escaped, then * becomes .* and ? becomes . and the whole is anchored.
            // "*.tmp|a?.txt" gives ^(.*\.tmp|a.\.txt)$, matched case-insensitively.
            return new Regex("^(" + string.Join("|", mask.Split('|').Select(m => Regex.Escape(m).Replace(@"\*", ".*").Replace(@"\?", "."))) + ")$",
                RegexOptions.IgnoreCase);
        }
    }
}
