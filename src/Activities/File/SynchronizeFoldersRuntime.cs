/*
 * Synchronizes two existing folders by copying files whose source copy is newer and creating
 * missing subfolders, in either two-way or mirrored mode. ExecuteStep lists folder1 through
 * FileFilter, copies each entry into folder2, and records the destination of every successful copy
 * in excludeTransferedFiles. In two-way mode, a second pass copies folder2 entries back into
 * folder1 and skips those just written. In mirrored mode, that pass instead deletes folder2
 * entries with no counterpart in folder1, using GetRelativePath to map paths between the trees.
 * Result rows go into an optional dataset, and progress climbs by one per item up to 85.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelveNex.Plugins.Runtime;
using BelveNex.Utilities.v10.Filter;
using BelveNex.Plugins.File.Activities.File;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Binders.File;
using BelveNex.Plugins.File.Constructs;
using BelveNex.Resources.Plugins.File;
using BelveNex.Plugins.Types;
using BelveNex.Utilities.v10;

namespace BelveNex.Plugins.File.Runtime.Activities.File
{
    /// <summary>
    /// Marks this class as the runtime that executes SynchronizeFoldersActivity.
    /// </summary>
    [ActivityRuntime(Executes = typeof(SynchronizeFoldersActivity))]
    public class SynchronizeFoldersRuntime : FileRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            SynchronizeFoldersBinder binder = args.Binder as SynchronizeFoldersBinder;
            // Both folders must already exist; the checks below throw DirectoryDoesNotExist before
            // anything is listed or copied.
            string folder1 = binder.RFolder1;
            string folder2 = binder.RFolder2;
            Log(String.Format(R.ActivityRunningSyncFolders, folder1, folder2));
            bool exactCopy = binder.ExactCopy;
            string include = binder.IncludeMask;
            string exclude = binder.ExcludeMask;
            bool includeSub = binder.IncludeSubFolders;
            bool readOnly = binder.IncludeReadOnly;
            // Any SyncType other than Mirrored runs the two-way path.
            bool mirrored = (binder.SyncType == SynchronizationType.Mirrored) ? true : false;
            string result = binder.ResultDataset;
            DataSet dsResult;
            string source1, source2;
            int count1, count2;
            List<String> foldersSource1, foldersSource2;
            FilterConstruct filterConstruct;
            FileFilter fileFilter, fileFilter2;
            List<String> excludeTransferedFiles;
            string item;
            try
            {
                if (!Directory.Exists(folder1)) throw new ActivityException(FileError.DirectoryDoesNotExist, R.ErrorFolderNotExist_f, folder1);
                if (!Directory.Exists(folder2)) throw new ActivityException(FileError.DirectoryDoesNotExist, R.ErrorFolderNotExist_f, folder2);
                // The seven columns are source, size, date, destination, is-directory, result and
                // error, the same order the CreateRow calls use. With no dataset name, dsResult is
                // null and every row add is guarded by the name check.
                dsResult = string.IsNullOrEmpty(result) ? null : new DataSet(R.DsScourceColumn, R.DsSourceSizeColumn, R.DsSourceDateColumn, R.DsDestinationColumn, R.DsDirectoryColumn, R.DsResultColumn, R.DsErrorColumn);
                // A mirrored exact copy ignores the include mask so every file is listed. The
                // deletion pass reuses the same masked listing, so with a narrower mask it would
                // compare only that subset.
                if (mirrored && exactCopy)
                {
                    include = "*";
                }
                source1 = string.Empty;
                source2 = string.Empty;
                // The include mask becomes the last path segment given to the filter, and a
                // trailing separator is not doubled. For example, folder1 C:\A with mask *.txt
                // gives C:\A\*.txt, and C:\A\ gives the same.
                if (folder1.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    source1 = folder1 + include;
                else
                    source1 = folder1 + Path.DirectorySeparatorChar + include;
                if (folder2.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    source2 = folder2 + include;
                else
                    source2 = folder2 + Path.DirectorySeparatorChar + include;
                count1 = 0;
                count2 = 0;
                foldersSource1 = new List<String>();
                foldersSource2 = new List<String>();
                // Exact copy overrides three options: no exclude mask, subfolders included, and
                // read-only targets included. Read-only targets then lose their flag before being
                // overwritten.
                if (exactCopy)
                {
                    exclude = string.Empty;
                    includeSub = true;
                    readOnly = true;
                }
                // One FilterConstruct serves every listing with only Source changed, so both sides
                // use the same masks and recursion. BothFileandFolder makes each list hold folders
                // as well as files, which the loops tell apart with Directory.Exists.
                filterConstruct = new FilterConstruct();
                filterConstruct.MatchCase = false;
                filterConstruct.Source = source1;
                filterConstruct.ExcludeMask = exclude;
                filterConstruct.RegularExpression = false;
                filterConstruct.SubFolder = includeSub;
                filterConstruct.IsOlder = false;
                filterConstruct.IsNewer = false;
                filterConstruct.OnlyFolders = false;
                filterConstruct.BothFileandFolder = true;
                fileFilter = new FileFilter();
                foldersSource1 = fileFilter.GetFileList(filterConstruct);
                count1 = foldersSource1.Count;
                // In two-way mode folder2 is listed here, before the first pass copies anything,
                // so files the first pass newly creates in folder2 are not in this list. Mirrored
                // mode lists folder2 only after the first pass.
                if (!mirrored)
                {
                    fileFilter2 = new FileFilter();
                    filterConstruct.Source = source2;
                    foldersSource2 = fileFilter2.GetFileList(filterConstruct);
                    count2 = foldersSource2.Count;
                }
                // Holds the destination paths of files copied in the first pass. Later passes
                // compare their own paths against it by exact string equality, so the two paths
                // must be formed the same way.
                excludeTransferedFiles = new List<String>();
                foreach (string file in foldersSource1)
                {
                    FileConstruct fileConstruct;
                    item = file;
                    fileConstruct = new FileConstruct();
                    fileConstruct.Result = Convert.ToInt32(FileError.Success);
                    fileConstruct.Source = item;
                    // Abort is checked per entry, so earlier copies, folder creations and
                    // deletions stay in place when the task is cancelled.
                    if (IsTaskAborting) throw new AmAbortException();
                    if (Progress < (decimal)85.0)
                    {
                        Progress += new decimal(1.0);
                    }
                    // A folder entry only creates the matching folder under folder2, with the
                    // target built from the folder1 and folder2 patterns; its contents arrive as
                    // separate list entries.
                    if (Directory.Exists(item))
                    {
                        DirectoryInfo dirSource = new DirectoryInfo(fileConstruct.Source);
                        fileConstruct.IsDirectory = true;
                        fileConstruct.ModifiedDate = dirSource.LastWriteTime;
                        fileConstruct.Destination = GenerateOutputFolderName(Path.Combine(folder1, "*"), item, Path.Combine(folder2, "*"), true);
                        if (!Directory.Exists(fileConstruct.Destination))
                        {
                            Log(String.Format(R.LogCreateDirectory, fileConstruct.Destination));
                            Directory.CreateDirectory(fileConstruct.Destination);
                        }
                    }
                    else
                    {
                        FileInfo fileInfo = new FileInfo(fileConstruct.Source);
                        fileConstruct.ModifiedDate = fileInfo.LastWriteTime;
                        fileConstruct.Size = fileInfo.Length;
                        fileConstruct.IsDirectory = false;
                        // Files are mapped from source1, the path that carries the include mask,
                        // while folders above are mapped from folder1 with a * segment.
                        fileConstruct.Destination = GenerateOutputFileName(source1, item, Path.Combine(folder2, "*"), true);
                        Log(R.ActivityRunningFileCopy, fileConstruct.Source, fileConstruct.Destination);
                        bool fileExist = System.IO.File.Exists(fileConstruct.Destination);
                        if (fileExist)
                        {
                            FileInfo destInfo = new FileInfo(fileConstruct.Destination);
                            FileInfo sourceInfo = new FileInfo(fileConstruct.Source);
                            // A copy happens only when the source is strictly newer. With both
                            // sides at 10:00, Compare returns 0, the item is marked
                            // FileNewerThanSource, and it is not copied.
                            int compareResult = DateTime.Compare(sourceInfo.LastWriteTime, destInfo.LastWriteTime);
                            if (compareResult <= 0)
                            {
                                fileConstruct.Result = Convert.ToInt32 (FileError.FileNewerThanSource);
                                fileConstruct.Error = String.Format(R.ErrorFileIsNewerThanSource_f, fileConstruct.Destination);
                                Log(fileConstruct.Error);
                            }
                            // When read-only targets are excluded, a read-only destination is
                            // marked FileReadOnly and reported through Muffle. This replaces any
                            // FileNewerThanSource result set just above.
                            if (!readOnly)
                            {
                                if ((System.IO.File.GetAttributes(fileConstruct.Destination) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                                {
                                    fileConstruct.Result = Convert.ToInt32(FileError.FileReadOnly);
                                    fileConstruct.Error = String.Format(R.ErrorFileIsReadOnly_f, fileConstruct.Destination);
                                    Muffle(delegate { throw new ActivityException(FileError.FileReadOnly, fileConstruct.Error); });
                                }
                            }
                        }
                        // Only entries still at Success are copied; any result set above skips the
                        // copy but still produces a row.
                        if (fileConstruct.Result == Convert.ToInt32(FileError.Success))
                        {
                            try
                            {
                                // Overwrite is allowed because the timestamp check has already
                                // decided the source wins; a read-only target that is included
                                // loses the flag first so it can be overwritten.
                                if (readOnly && fileExist) ToggleFileAttribute(fileConstruct.Destination, FileAttributes.ReadOnly);
                                System.IO.File.Copy(fileConstruct.Source, fileConstruct.Destination, true);
                                // Only successful copies are recorded, so skipped or failed files
                                // can still be handled by the second pass.
                                excludeTransferedFiles.Add(fileConstruct.Destination);
                            }
                            catch (UnauthorizedAccessException e)
                            {
                                // A permission failure marks this row LowPermission and goes
                                // through Muffle; if Muffle returns, the loop moves on to the next
                                // entry.
                                fileConstruct.Result = Convert.ToInt32(FileError.LowPermission);
                                fileConstruct.Error = e.Message;
                                Muffle(delegate { throw new ActivityException(FileError.LowPermission, e.Message); });
                            }
                            catch
                            {
                                throw;
                            }
                        }
                    }
                    // Folder entries also get a row; their size field is never set in this method.
                    if (!string.IsNullOrEmpty(result))
                    {
                        dsResult.Rows.Add(dsResult.CreateRow(fileConstruct.Source, fileConstruct.Size, fileConstruct.ModifiedDate, fileConstruct.Destination, fileConstruct.IsDirectory, fileConstruct.Result, fileConstruct.Error));
                    }
                }
                // Two-way mode runs the second pass; the else branch is the mirror
                // deletion pass.
                if (!mirrored)
                {
                    // Runs the same steps as the first pass with the roles swapped: folder2
                    // entries are the sources and folder1 is the target.
                    foreach (string dfile in foldersSource2)
                    {
                        FileConstruct fileConstruct;
                        item = dfile;
                        fileConstruct = new FileConstruct();
                        fileConstruct.Result = Convert.ToInt32(FileError.Success);
                        fileConstruct.Source = item;
                        if (IsTaskAborting) throw new AmAbortException();
                        if (Progress < (decimal)85.0)
                        {
                            Progress += new decimal(1.0);
                        }
                        if (Directory.Exists(item))
                        {
                            DirectoryInfo dirSource = new DirectoryInfo(fileConstruct.Source);
                            fileConstruct.IsDirectory = true;
                            fileConstruct.ModifiedDate = dirSource.LastWriteTime;
                            fileConstruct.Destination = GenerateOutputFolderName(Path.Combine(folder2, "*"), item, Path.Combine(folder1, "*"), true);
                            if (!Directory.Exists(fileConstruct.Destination))
                            {
                                Log(String.Format(R.LogCreateDirectory, fileConstruct.Destination));
                                Directory.CreateDirectory(fileConstruct.Destination);
                            }
                        }
                        else
                        {
                            FileInfo fileInfo = new FileInfo(fileConstruct.Source);
                            fileConstruct.ModifiedDate = fileInfo.LastWriteTime;
                            fileConstruct.Size = fileInfo.Length;
                            fileConstruct.IsDirectory = false;
                            fileConstruct.Destination = GenerateOutputFileName(source2, item, Path.Combine(folder1, "*"), true);
                            Log(R.ActivityRunningFileCopy, fileConstruct.Source, fileConstruct.Destination);
                            // This folder2 file was just overwritten from folder1 in the first
                            // pass, so it is logged as synced and not copied back. Its row is
                            // added here because continue skips the row add at the end of the
                            // loop.
                            if (excludeTransferedFiles.Contains(fileConstruct.Source))
                            {
                                fileConstruct.Error = String.Format(R.LogFileIsSynced, fileConstruct.Source);
                                Log(fileConstruct.Error);
                                if (!string.IsNullOrEmpty(result))
                                {
                                    dsResult.Rows.Add(dsResult.CreateRow(fileConstruct.Source, fileConstruct.Size, fileConstruct.ModifiedDate, fileConstruct.Destination, fileConstruct.IsDirectory, fileConstruct.Result, fileConstruct.Error));
                                }
                                continue;
                            }
                            else
                            {
                                bool fileExist = System.IO.File.Exists(fileConstruct.Destination);
                                if (fileExist)
                                {
                                    FileInfo destInfo = new FileInfo(fileConstruct.Destination);
                                    FileInfo sourceInfo = new FileInfo(fileConstruct.Source);
                                    // The same strictly-newer rule applies in this direction:
                                    // equal timestamps leave the folder1 copy untouched.
                                    int compareResult = DateTime.Compare(sourceInfo.LastWriteTime, destInfo.LastWriteTime);
                                    if (compareResult <= 0)
                                    {
                                        fileConstruct.Result = Convert.ToInt32(FileError.FileNewerThanSource);
                                        fileConstruct.Error = String.Format(R.ErrorFileIsNewerThanSource_f, fileConstruct.Destination);
                                        Log(fileConstruct.Error);
                                    }
                                    if (!readOnly)
                                    {
                                        if ((System.IO.File.GetAttributes(fileConstruct.Destination) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                                        {
                                            fileConstruct.Result = Convert.ToInt32(FileError.FileReadOnly);
                                            fileConstruct.Error = String.Format(R.ErrorFileIsReadOnly_f, fileConstruct.Destination);
                                            Muffle(delegate { throw new ActivityException(FileError.FileReadOnly, fileConstruct.Error); });
                                        }
                                    }
                                }
                                if (fileConstruct.Result == Convert.ToInt32(FileError.Success))
                                {
                                    try
                                    {
                                        // Same order as the first pass: a read-only target loses
                                        // the flag, then is overwritten. These copies are not
                                        // recorded, since no later pass reads the list.
                                        if (readOnly && fileExist) ToggleFileAttribute(fileConstruct.Destination, FileAttributes.ReadOnly);
                                        System.IO.File.Copy(fileConstruct.Source, fileConstruct.Destination, true);
                                    }
                                    catch (UnauthorizedAccessException e)
                                    {
                                        fileConstruct.Result = Convert.ToInt32(FileError.LowPermission);
                                        fileConstruct.Error = e.Message;
                                        Muffle(delegate { throw new ActivityException(FileError.LowPermission, e.Message); });
                                    }
                                    catch
                                    {
                                        throw;
                                    }
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(result))
                        {
                            dsResult.Rows.Add(dsResult.CreateRow(fileConstruct.Source, fileConstruct.Size, fileConstruct.ModifiedDate, fileConstruct.Destination, fileConstruct.IsDirectory, fileConstruct.Result, fileConstruct.Error));
                        }
                    }
                }
                else
                {
                    // The mirror listing is taken after the first pass, so it includes files just
                    // copied into folder2; the excludeTransferedFiles check below skips those.
                    fileFilter2 = new FileFilter();
                    filterConstruct.Source = source2;
                    foldersSource2 = fileFilter2.GetFileList(filterConstruct);
                    foreach (string file in foldersSource2)
                    {
                        item = file;
                        if (IsTaskAborting) throw new AmAbortException();
                        if (Progress < (decimal)85)
                        {
                            Progress += new decimal(1.0);
                        }
                        // Each entry is rechecked on disk because it may already be gone, for
                        // example when it sat under a folder deleted earlier in this loop. Such an
                        // entry matches neither check and is skipped.
                        if (Directory.Exists(item))
                        {
                            // The relative path maps a folder2 entry to its counterpart in
                            // folder1. With folder2 C:\B, folder1 C:\A and entry C:\B\sub, the
                            // check looks for C:\A\sub, and the folder is deleted if that is
                            // missing.
                            string npath = Path.Combine(folder1, GetRelativePath(item, folder2));
                            if (!Directory.Exists(npath))
                            {
                                Log(String.Format(R.ActivityRunningDeleteFolder, item));
                                FileRuntime.DeleteDirectory(item);
                            }
                        }
                        else if (System.IO.File.Exists(item))
                        {
                            if (excludeTransferedFiles.Contains(item)) continue;
                            string npath = Path.Combine(folder1, GetRelativePath(item, folder2));
                            if (!System.IO.File.Exists(npath))
                            {
                                Log(String.Format(R.ActivityRunningDeleteFile, item));
                                // Attributes are reset to Normal first because File.Delete throws
                                // on a read-only file.
                                System.IO.File.SetAttributes(item, FileAttributes.Normal);
                                System.IO.File.Delete(item);
                            }
                        }
                    }
                }
                // Progress is pinned at 85 whatever the entry count, and moves to 90 only after
                // the dataset is saved.
                Progress = 85;
                if (!string.IsNullOrEmpty(result))
                {
                    CreateDataset(result, dsResult);
                }
                Progress = 90;
            }
            catch (AmAbortException)
            {
                // Abort and BelveNex exceptions pass through unchanged. Any other exception, such
                // as an IOException from a copy or delete, becomes an OperationFailed
                // ActivityException with the original message; work already done stays on disk.
                throw;
            }
            catch (BelveNexException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ActivityException(FileError.OperationFailed, R.ErrorFileSystemFailed_f, e.Message);
            }
        }
        /// <summary>
        /// Returns filespec relative to folder by building two Uri objects and letting
        /// MakeRelativeUri compute the difference. Both paths must be absolute, because new Uri
        /// throws UriFormatException on a relative path. The relative Uri uses forward slashes and
        /// percent-escapes such as %20, so slashes are turned back into the platform separator and
        /// escapes are decoded. Example: C:\B\sub\a.txt against C:\B gives sub/a.txt, returned as
        /// sub\a.txt on Windows.
        /// </summary>
        protected string GetRelativePath(string filespec, string folder)
        {
            Uri pathUri = new Uri(filespec);
            // Folders must end in a slash
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                // Without the trailing separator, Uri treats the last folder name as a file, so
                // C:\B would yield B/sub/a.txt instead of sub/a.txt.
                folder += Path.DirectorySeparatorChar;
            }
            Uri folderUri = new Uri(folder);
            return Uri.UnescapeDataString(folderUri.MakeRelativeUri(pathUri).ToString().Replace('/', Path.DirectorySeparatorChar));
        }
    }
}
