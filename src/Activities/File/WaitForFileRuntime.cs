/*
 * Waits on the file system in one of three binder modes: until a matching file is written, until
 * any matching file exists, or until every matching file is gone. ExecuteStep resolves the path
 * pattern and builds include and exclude regexes from pipe-separated wildcards. It also builds a
 * FilterConstruct of age and attribute rules. It then either answers at once from a FileFilter
 * listing or starts a FileSystemWatcher. The watcher handlers apply the same tests, record
 * FileName and set WaitEnded, while ExecuteStep polls that flag every 100 ms and checks for abort.
 * On success the result variable gets a name and the result dataset gets file details.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.IO;
using BelveNex.Plugins.File.Activities.File;
using BelveNex.Plugins.File.Binders.File;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Runtime.Core;
using BelveNex.Plugins.Types;
using BelveNex.Plugins.File.Events;
using BelveNex.Utilities.v10.Filter;
using BelveNex.Resources.Plugins.File;


namespace BelveNex.Plugins.File.Runtime.Activities.File
{
    [ActivityRuntimeAttribute(Executes = typeof(WaitForFileActivity))]
    public class WaitForFileRuntime : ActivityRuntime
    {
        /// <summary>
        /// Built from the last path segment of the resolved source path; it stays null when that
        /// segment is empty, and then every name passes the include test.
        /// </summary>
        private Regex _IncludeMatcher;
        /// <summary>
        /// Built from the binder's exclude mask. It is null when the mask is empty, and then no
        /// name is excluded.
        /// </summary>
        private Regex _ExcludeMatcher;
        /// <summary>
        /// Filled by GetFilterConstruct during ExecuteStep. GetFileList and the watcher handlers
        /// both read it, so it must be set before either runs.
        /// </summary>
        private FilterConstruct FilterConstruct;

        /// <summary>
        /// The watcher handlers run on thread-pool threads. They only raise WaitEnded, which the
        /// polling loops in ExecuteStep read.
        /// </summary>
        private FileSystemWatcher _FileSystemWatcher;
        /// <summary>
        /// Set to true by a handler once the wait condition holds. The polling loops in ExecuteStep
        /// exit on it.
        /// </summary>
        private bool WaitEnded = false;
        /// <summary>
        /// The full path from the event that ended the wait. In the delete mode it holds the last
        /// path removed.
        /// </summary>
        private string FileName = string.Empty;
        private WaitForFileBinder Binder;
        /// <summary>
        /// The files that matched when the step started. In WaitUntilAllDeleted, the delete and
        /// rename handlers remove entries from it until it is empty.
        /// </summary>
        private List<string> fileList;

        /// <summary>
        /// Resets the per-run state first, because the runtime object keeps FileName, WaitEnded
        /// and the matchers in fields, and a value left over from an earlier run would end the
        /// wait at once or filter the wrong names.
        /// </summary>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            FileName = string.Empty;
            WaitEnded = false;
            _IncludeMatcher = null;
            _ExcludeMatcher = null;

            Binder = (WaitForFileBinder)args.Binder;
            Log(R.ActivityRunningWaitForFile, Binder.File);

            // Checked before any file-system work, so an abort raised before the step throws
            // without creating a watcher.
            if (IsTaskAborting)
                throw new AmAbortException();

            Progress = 35;
            fileList = new List<string>();

            // A plain existing directory gains a trailing *, and a path without a directory part
            // is placed under the current directory.
            string inputSourcePath = GetInputSourcePath(Binder.File);
            // Only the first pipe-separated source supplies the watched directory. For example,
            // C:\in\a.txt|b.txt watches C:\in.
            string[] sources = inputSourcePath.Split('|');
            string filePath = Path.GetDirectoryName(sources[0]);

            // Takes everything after the last separator of the whole string, so a piped value
            // yields several names. For example, C:\in\a*.txt|b.txt gives a*.txt|b.txt, which
            // becomes one regex with two alternatives. A directory input ends in * and so matches
            // every name.
            string fileName = inputSourcePath.Substring(inputSourcePath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            if (!String.IsNullOrEmpty(fileName))
                this._IncludeMatcher = GetRegexFromPipedExpressions(fileName);

            if (!String.IsNullOrEmpty(Binder.ExcludeMask))
                this._ExcludeMatcher = GetRegexFromPipedExpressions(Binder.ExcludeMask);

            // Must run before any branch, because GetFileList and every handler read
            // FilterConstruct.
            GetFilterConstruct(inputSourcePath, this.Binder);

            // This mode checks no existing files and subscribes only to Changed. The wait ends on
            // a later write, size, time or name change to a matching file, not on the file merely
            // being present.
            if (Binder.Mode == WaitForFileMode.WaitUntilCreated)
            {
                _FileSystemWatcher = new FileSystemWatcher();
                _FileSystemWatcher.IncludeSubdirectories = false;
                _FileSystemWatcher.Path = filePath;
                // LastAccess is included, so an access-time update on a matching file can also
                // raise Changed and end the wait.
                _FileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite
                    | NotifyFilters.FileName
                    | NotifyFilters.Size
                    | NotifyFilters.LastWrite
                    | NotifyFilters.LastAccess
                    | NotifyFilters.CreationTime;


                _FileSystemWatcher.Changed += OnFileChanged;
                _FileSystemWatcher.EnableRaisingEvents = true;
                // Polls every 100 ms so an abort is noticed even when no event arrives. The
                // watcher is disposed on both the abort path and the normal exit.
                while (this.WaitEnded == false)
                {
                    if (IsTaskAborting)
                    {
                        _FileSystemWatcher.Dispose();
                        throw new AmAbortException();
                    }

                    PumpMessages();
                    Thread.Sleep(100);
                }
                _FileSystemWatcher.Dispose();

                if (!String.IsNullOrEmpty(Binder.ResultVariable))
                {
                    UpdateVariable(Binder.ResultVariable, FileName);
                }
                // The dataset gets one row, describing the file whose event ended the wait.
                if (!String.IsNullOrEmpty(Binder.ResultDataset))
                {

                    DataSet resultDataset = new DataSet("Name", "Size", "CreatedOn", "ModifiedOn", "AccessedOn", "IsFolder", "IsReadOnly", "IsArchive", "IsSystem", "IsHidden", "IsCompressed", "IsAccessible"); ;
                    // With InUse set, Utilities.WaitUntilFileIsAccessible is called before the
                    // file's details are read.
                    if (Binder.InUse)
                        Utilities.WaitUntilFileIsAccessible(FileName, this);

                    FileInfo file = new FileInfo(FileName);
                    FileInfoConstruct fileInfo = new FileInfoConstruct();
                    fileInfo.Name = file.FullName;
                    fileInfo.Size = file.Length;
                    fileInfo.CreatedOn = file.CreationTime;
                    fileInfo.ModifiedOn = file.LastWriteTime;
                    fileInfo.AccessedOn = file.LastAccessTime;
                    fileInfo.IsFolder = false;
                    fileInfo.IsReadOnly = file.IsReadOnly;

                    // Each flag is tested by masking the attribute set. A flag becomes true only
                    // when the bit is present.
                    if ((file.Attributes & FileAttributes.Compressed) == FileAttributes.Compressed)
                    {
                        fileInfo.IsCompressed = true;
                    }
                    if ((file.Attributes & FileAttributes.Archive) == FileAttributes.Archive)
                    {
                        fileInfo.IsArchive = true;
                    }
                    if ((file.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                    {
                        fileInfo.IsHidden = true;
                    }
                    if ((file.Attributes & FileAttributes.System) == FileAttributes.System)
                    {
                        fileInfo.IsSystem = true;
                    }

                    // Is File Accessible
                    fileInfo.IsAccessible = Utilities.IsFileAccessible(FileName);

                    // Values follow the column order given to the DataSet constructor. Boolean
                    // columns are written as the strings YES and NO.
                    resultDataset.AddRow(
                        fileInfo.Name,
                        fileInfo.Size,
                        fileInfo.CreatedOn,
                        fileInfo.ModifiedOn,
                        fileInfo.AccessedOn,
                        fileInfo.IsFolder ? "YES" : "NO",
                        fileInfo.IsReadOnly ? "YES" : "NO",
                        fileInfo.IsArchive ?  "YES" : "NO",
                        fileInfo.IsSystem ? "YES" : "NO",
                        fileInfo.IsHidden ? "YES" : "NO",
                        fileInfo.IsCompressed ? "YES" : "NO",
                        fileInfo.IsAccessible ? "YES" : "NO"
                        );


                    CreateDataset(Binder.ResultDataset, resultDataset);
                }

                return;
            }
            else
            {
                // The startup listing comes from FileFilter using the same FilterConstruct whose
                // age and attribute rules the handlers also check.
                fileList = GetFileList();
                Progress = 60;
                // Files already present end the wait at once. The variable gets the first listed
                // file, and the dataset gets one row for each listed file that still exists.
                if (Binder.Mode == WaitForFileMode.WaitUntilAnyCreated)
                {
                    if (fileList != null && fileList.Count > 0)
                    {
                        if (!String.IsNullOrEmpty(Binder.ResultVariable))
                        {
                            UpdateVariable(Binder.ResultVariable, fileList[0]);
                        }
                        if (!String.IsNullOrEmpty(Binder.ResultDataset))
                        {
                            DataSet resultDataset = new DataSet("Name", "Size", "CreatedOn", "ModifiedOn", "AccessedOn", "IsFolder", "IsReadOnly", "IsArchive", "IsSystem", "IsHidden", "IsCompressed", "IsAccessible"); ;
                            
                            foreach (var file in fileList)
                            {
                                if (Binder.InUse)
                                    Utilities.WaitUntilFileIsAccessible(file, this);


                                // Checked for each file, so a long list can be aborted part-way
                                // through.
                                if (IsTaskAborting)
                                    throw new AmAbortException();

                                // Skips a file removed between listing and reporting, so the
                                // dataset can have fewer rows than fileList.
                                if (System.IO.File.Exists(file))
                                {
                                    FileInfoConstruct fileInfo = new FileInfoConstruct();
                                    FileInfo fileInfoTemp = new FileInfo(file);
                                    fileInfo.Name = fileInfoTemp.FullName;
                                    fileInfo.Size = fileInfoTemp.Length;
                                    fileInfo.CreatedOn = fileInfoTemp.CreationTime;
                                    fileInfo.ModifiedOn = fileInfoTemp.LastWriteTime;
                                    fileInfo.AccessedOn = fileInfoTemp.LastAccessTime;
                                    fileInfo.IsFolder = false;
                                    fileInfo.IsReadOnly = fileInfoTemp.IsReadOnly;

                                    if ((fileInfoTemp.Attributes & FileAttributes.Compressed) == FileAttributes.Compressed)
                                    {
                                        fileInfo.IsCompressed = true;
                                    }
                                    if ((fileInfoTemp.Attributes & FileAttributes.Archive) == FileAttributes.Archive)
                                    {
                                        fileInfo.IsArchive = true;
                                    }
                                    if ((fileInfoTemp.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                                    {
                                        fileInfo.IsHidden = true;
                                    }
                                    if ((fileInfoTemp.Attributes & FileAttributes.System) == FileAttributes.System)
                                    {
                                        fileInfo.IsSystem = true;
                                    }

                                    // Is File Accessible
                                    fileInfo.IsAccessible = Utilities.IsFileAccessible(file);

                                    resultDataset.AddRow(
                                        fileInfo.Name,
                                        fileInfo.Size,
                                        fileInfo.CreatedOn,
                                        fileInfo.ModifiedOn,
                                        fileInfo.AccessedOn,
                                        fileInfo.IsFolder ? "YES" : "NO",
                                        fileInfo.IsReadOnly ? "YES" : "NO",
                                        fileInfo.IsArchive ? "YES" : "NO",
                                        fileInfo.IsSystem ? "YES" : "NO",
                                        fileInfo.IsHidden ? "YES" : "NO",
                                        fileInfo.IsCompressed ? "YES" : "NO",
                                        fileInfo.IsAccessible ? "YES" : "NO"
                                        );
                                }
                            }

                            // Created even when every listed file was skipped; in that case it has
                            // columns but no rows.
                            CreateDataset(Binder.ResultDataset, resultDataset);

                        }

                        return;
                    }

                    // This will be triggered if the file is being created for the first time, the file didn't exist before
                    // Or the file is already existing and the fileList is empty
                    _FileSystemWatcher = new FileSystemWatcher();
                    _FileSystemWatcher.IncludeSubdirectories = false;
                    _FileSystemWatcher.Path = filePath;
                    _FileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite
                        | NotifyFilters.FileName
                        | NotifyFilters.Size
                        | NotifyFilters.LastWrite
                        | NotifyFilters.LastAccess
                        | NotifyFilters.CreationTime;


                    _FileSystemWatcher.Created += OnFileCreated;
                    _FileSystemWatcher.Renamed += OnFileCreatedRenamed;
                    _FileSystemWatcher.Changed += OnFileChanged;
                    _FileSystemWatcher.EnableRaisingEvents = true;
                    while (this.WaitEnded == false)
                    {
                        if (IsTaskAborting)
                        {
                            _FileSystemWatcher.Dispose();
                            throw new AmAbortException();
                        }

                        PumpMessages();
                        Thread.Sleep(100);
                    }
                    _FileSystemWatcher.Dispose();

                    // In this mode the InUse wait runs before the variable is set and regardless
                    // of whether a dataset is requested.
                    if (Binder.InUse)
                        Utilities.WaitUntilFileIsAccessible(FileName, this);

                    if (!String.IsNullOrEmpty(Binder.ResultVariable))
                    {
                        UpdateVariable(Binder.ResultVariable, FileName);
                    }
                    if (!String.IsNullOrEmpty(Binder.ResultDataset))
                    {

                        DataSet resultDataset = new DataSet("Name", "Size", "CreatedOn", "ModifiedOn", "AccessedOn", "IsFolder", "IsReadOnly", "IsArchive", "IsSystem", "IsHidden", "IsCompressed", "IsAccessible"); ;

                        // FileName was set by the handler that ended the wait, so this describes
                        // that single file.
                        FileInfo file = new FileInfo(FileName);
                        FileInfoConstruct fileInfo = new FileInfoConstruct();
                        fileInfo.Name = file.FullName;
                        fileInfo.Size = file.Length;
                        fileInfo.CreatedOn = file.CreationTime;
                        fileInfo.ModifiedOn = file.LastWriteTime;
                        fileInfo.AccessedOn = file.LastAccessTime;
                        fileInfo.IsFolder = false;
                        fileInfo.IsReadOnly = file.IsReadOnly;

                        if ((file.Attributes & FileAttributes.Compressed) == FileAttributes.Compressed)
                        {
                            fileInfo.IsCompressed = true;
                        }
                        if ((file.Attributes & FileAttributes.Archive) == FileAttributes.Archive)
                        {
                            fileInfo.IsArchive = true;
                        }
                        if ((file.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                        {
                            fileInfo.IsHidden = true;
                        }
                        if ((file.Attributes & FileAttributes.System) == FileAttributes.System)
                        {
                            fileInfo.IsSystem = true;
                        }

                        // Is File Accessible
                        fileInfo.IsAccessible = Utilities.IsFileAccessible(FileName);

                        resultDataset.AddRow(
                            fileInfo.Name,
                            fileInfo.Size,
                            fileInfo.CreatedOn,
                            fileInfo.ModifiedOn,
                            fileInfo.AccessedOn,
                            fileInfo.IsFolder ? "YES" : "NO",
                            fileInfo.IsReadOnly ? "YES" : "NO",
                            fileInfo.IsArchive ? "YES" : "NO",
                            fileInfo.IsSystem ? "YES" : "NO",
                            fileInfo.IsHidden ? "YES" : "NO",
                            fileInfo.IsCompressed ? "YES" : "NO",
                            fileInfo.IsAccessible ? "YES" : "NO"
                            );


                        CreateDataset(Binder.ResultDataset, resultDataset);
                    }

                }
                else if (Binder.Mode == WaitForFileMode.WaitUntilAllDeleted)
                {
                    // With no matching file at startup the wait ends at once. The variable gets
                    // the binder's File value rather than a resolved path, and the dataset has
                    // columns but no rows.
                    if (fileList != null && fileList.Count == 0)
                    {
                        if (!String.IsNullOrEmpty(Binder.ResultVariable))
                        {
                            UpdateVariable(Binder.ResultVariable, Binder.File);
                        }

                        if (!String.IsNullOrEmpty(Binder.ResultDataset))
                        {
                            DataSet resultDataset = new DataSet("Name", "Size", "CreatedOn", "ModifiedOn", "AccessedOn", "IsFolder", "IsReadOnly", "IsArchive", "IsSystem", "IsHidden", "IsCompressed", "IsAccessible"); ;
                            CreateDataset(Binder.ResultDataset, resultDataset);

                        }

                        return;
                    }

                    // This will be triggered once all the matching files have been deleted or renamed
                    _FileSystemWatcher = new FileSystemWatcher();
                    _FileSystemWatcher.IncludeSubdirectories = false;
                    _FileSystemWatcher.Path = filePath;
                    _FileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite
                        | NotifyFilters.FileName
                        | NotifyFilters.Size
                        | NotifyFilters.LastWrite
                        | NotifyFilters.LastAccess
                        | NotifyFilters.CreationTime;


                    _FileSystemWatcher.Deleted += OnFileDeleted;
                    _FileSystemWatcher.Renamed += OnFileDeletedRenamed;
                    _FileSystemWatcher.EnableRaisingEvents = true;
                    while (this.WaitEnded == false)
                    {
                        if (IsTaskAborting)
                        {
                            _FileSystemWatcher.Dispose();
                            throw new AmAbortException();
                        }

                        PumpMessages();
                        Thread.Sleep(100);
                    }
                    _FileSystemWatcher.Dispose();

                    // The results match the immediate case: the File value for the variable, and
                    // an empty dataset.
                    if (!String.IsNullOrEmpty(Binder.ResultVariable))
                    {
                        UpdateVariable(Binder.ResultVariable, Binder.File);
                    }

                    if (!String.IsNullOrEmpty(Binder.ResultDataset))
                    {
                        DataSet resultDataset = new DataSet("Name", "Size", "CreatedOn", "ModifiedOn", "AccessedOn", "IsFolder", "IsReadOnly", "IsArchive", "IsSystem", "IsHidden", "IsCompressed", "IsAccessible"); ;
                        CreateDataset(Binder.ResultDataset, resultDataset);
                    }
                }
                
            }
        }

        /// <summary>
        /// Tests the new name, so a file renamed into the pattern counts as created. The existence,
        /// attribute and age tests that follow are the same as in OnFileCreated.
        /// </summary>
        private void OnFileCreatedRenamed(object sender, RenamedEventArgs e)
        {
            if ((this._IncludeMatcher == null || this._IncludeMatcher.IsMatch(e.Name))
                && (this._ExcludeMatcher == null || !this._ExcludeMatcher.IsMatch(e.Name)))
            {
                // Exists is checked because the file may already be gone by the time the event is
                // handled.
                FileInfo file = new FileInfo(e.FullPath);
                if (file.Exists)
                {
                    if (
                        CheckFileAttributes(this.FilterConstruct, file.Attributes) &&
                        IsOlderThan(this.FilterConstruct, file.LastWriteTime) &&
                        IsNewerThan(this.FilterConstruct, file.LastWriteTime))
                    {
                        // Turns off further events once the wait is satisfied. FileName is set
                        // before WaitEnded, and ExecuteStep reads it after its loop exits.
                        _FileSystemWatcher.EnableRaisingEvents = false;
                        FileName = e.FullPath;
                        WaitEnded = true;
                    }
                }
            }
        }
        
        /// <summary>
        /// Handles new files in WaitUntilAnyCreated. It applies the include and exclude regexes to
        /// e.Name, then the attribute, older-than and newer-than rules to the file's last write
        /// time.
        /// </summary>
        private void OnFileCreated(object source, FileSystemEventArgs e)
        {
            if ((this._IncludeMatcher == null || this._IncludeMatcher.IsMatch(e.Name))
                && (this._ExcludeMatcher == null || !this._ExcludeMatcher.IsMatch(e.Name)))
            {
                FileInfo file = new FileInfo(e.FullPath);
                if (file.Exists)
                {
                    if (
                        CheckFileAttributes(this.FilterConstruct, file.Attributes) &&
                        IsOlderThan(this.FilterConstruct, file.LastWriteTime) &&
                        IsNewerThan(this.FilterConstruct, file.LastWriteTime))
                    {
                        _FileSystemWatcher.EnableRaisingEvents = false;
                        FileName = e.FullPath;
                        WaitEnded = true;
                    }
                }
            }
        }

        /// <summary>
        /// Used by both WaitUntilCreated and WaitUntilAnyCreated. Because IncludeSubdirectories is
        /// false, e.Name is a bare file name, which the anchored regexes match whole.
        /// </summary>
        private void OnFileChanged(object source, FileSystemEventArgs e)
        {
            if ((this._IncludeMatcher == null || this._IncludeMatcher.IsMatch(e.Name))
                && (this._ExcludeMatcher == null || !this._ExcludeMatcher.IsMatch(e.Name)))
            {
                FileInfo file = new FileInfo(e.FullPath);
                if (file.Exists)
                {
                    if (
                        CheckFileAttributes(this.FilterConstruct, file.Attributes) &&
                        IsOlderThan(this.FilterConstruct, file.LastWriteTime) &&
                        IsNewerThan(this.FilterConstruct, file.LastWriteTime))
                    {
                        _FileSystemWatcher.EnableRaisingEvents = false;
                        FileName = e.FullPath;
                        WaitEnded = true;
                    }
                }
            }
        }

        /// <summary>
        /// Runs only in WaitUntilAllDeleted. Entries are compared with e.FullPath as exact strings.
        /// The count check runs even when nothing was removed.
        /// </summary>
        private void OnFileDeleted(object source, FileSystemEventArgs e)
        {
            if ((this._IncludeMatcher == null || this._IncludeMatcher.IsMatch(e.Name))
                && (this._ExcludeMatcher == null || !this._ExcludeMatcher.IsMatch(e.Name)))
            {
                if (fileList.Contains(e.FullPath))
                {
                    fileList.Remove(e.FullPath);
                }

                // For example, with two matching files at startup, the first delete leaves Count
                // at 1 and the wait continues. The second leaves 0 and ends the wait, with
                // FileName set to that path.
                if (fileList.Count == 0)
                {
                    _FileSystemWatcher.EnableRaisingEvents = false;
                    FileName = e.FullPath;
                    WaitEnded = true;
                }
            }
        }

        /// <summary>
        /// Uses the old name because the file being waited on is the one leaving, and a rename away
        /// counts as a delete.
        /// </summary>
        private void OnFileDeletedRenamed(object sender, RenamedEventArgs e)
        {
            // Checks the old name, because the file that was being waited on is the one leaving.
            // A rename away counts as a delete: the wait ends once no matching file is left.
            if ((this._IncludeMatcher == null || this._IncludeMatcher.IsMatch(e.OldName))
                && (this._ExcludeMatcher == null || !this._ExcludeMatcher.IsMatch(e.OldName)))
            {
                // List.Remove returns false and changes nothing when the old path is not listed.
                fileList.Remove(e.OldFullPath);
                if (fileList.Count == 0)
                {
                    _FileSystemWatcher.EnableRaisingEvents = false;
                    FileName = e.OldFullPath;
                    WaitEnded = true;
                }
            }
        }

        /// <summary>
        /// Normalizes the binder's File value. A single existing directory becomes dir\*, and a
        /// value with no directory part is placed under Environment.CurrentDirectory. Throws an
        /// ActivityException with FileDirectoryNotFound when the first source's directory does not
        /// exist. For example, the folder C:\in becomes C:\in\*.
        /// </summary>
        protected string GetInputSourcePath(string inputSourcePath)
        {
            if (!inputSourcePath.Contains("|"))
            {
                if (Directory.Exists(inputSourcePath))
                {
                    inputSourcePath = Path.Combine(inputSourcePath, "*");
                }
            }
            string[] sources = inputSourcePath.Split('|');
            string inputPath = Path.GetDirectoryName(sources[0]);

            if (!String.IsNullOrEmpty(inputPath))
            {
                if (!Directory.Exists(inputPath))
                {
                    throw new ActivityException(FileError.FileDirectoryNotFound,
                        R.ErrorFolderNotExist_f,
                        inputPath);
                }
            }
            else
            {
                // A piped value is joined to the current directory by plain concatenation rather
                // than Path.Combine. Only the first source gets the directory, so a.txt|b.txt
                // becomes the current directory, a separator, then a.txt|b.txt.
                if (!inputSourcePath.Contains("|"))
                    inputSourcePath = Path.Combine(Environment.CurrentDirectory, inputSourcePath);
                else
                    inputSourcePath = Environment.CurrentDirectory + Path.DirectorySeparatorChar + inputSourcePath;
            }
            return inputSourcePath;
        }

        /// <summary>
        /// Returns FileFilter's listing for the FilterConstruct field, so GetFilterConstruct must
        /// have run first. Exceptions from the filter are rethrown unchanged.
        /// </summary>
        public List<string> GetFileList()
        {
            List<string> retValue = new List<string>();
            FileFilter fFilter = new FileFilter();

            try
            {
                fFilter.StopExecution = false;
                retValue = fFilter.GetFileList(this.FilterConstruct);
            }
            catch
            {
                throw;
            }

            return retValue;
        }
        
        /// <summary>
        /// Copies the binder's source, case, exclude, age, subfolder and attribute settings into
        /// the FilterConstruct field. Date conversion happens here, so a conversion failure is
        /// raised before any wait begins.
        /// </summary>
        private void GetFilterConstruct(string inputPath, WaitForFileBinder binder)
        {
            FilterConstruct = new FilterConstruct();

            FilterConstruct.Source = inputPath;
            FilterConstruct.MatchCase = binder.MatchCase;
            FilterConstruct.ExcludeMask = binder.ExcludeMask;
            FilterConstruct.RegularExpression = binder.ExcludeRegularExpression;
            FilterConstruct.ExcludeMask = binder.ExcludeMask;
            FilterConstruct.RegularExpression = binder.ExcludeRegularExpression;

            FilterConstruct.IsOlder = binder.HasIfOlderThan;
            if (FilterConstruct.IsOlder)
            {
                FilterConstruct.OlderDateTime = Convert.ToDateTime(binder.IfOlderThan.DateTimeExpression);
            }

            FilterConstruct.IsNewer = binder.HasIfNewerThan;
            if (FilterConstruct.IsNewer)
            {
                FilterConstruct.NewerDateTime = Convert.ToDateTime(binder.IfNewerThan.DateTimeExpression);
            }
            FilterConstruct.SubFolder = binder.IncludeSubFolders;

            // Attribute rules are copied only when attribute filter text is set. Otherwise the
            // construct keeps the values it was created with.
            if (!string.IsNullOrEmpty(binder.AttributesBinder.AttributeFilter))
            {
                FilterConstruct.Readonly = (int)binder.AttributesBinder.ReadOnly;
                FilterConstruct.Archive = (int)binder.AttributesBinder.Archive;
                FilterConstruct.System = (int)binder.AttributesBinder.System;
                FilterConstruct.Hidden = (int)binder.AttributesBinder.Hidden;
                FilterConstruct.Compressed = (int)binder.AttributesBinder.Compression;
                FilterConstruct.Encrypted = (int)binder.AttributesBinder.Encryption;
            }
        }
        
        /// <summary>
        /// Turns pipe-separated wildcards into one case-insensitive regex with each alternative
        /// anchored. For example, *.txt|a?.log becomes ^.*\.txt$|^a.\.log$, which matches Notes.TXT
        /// and ab.log but not ab.log.bak. Returns null only for null input.
        /// </summary>
        protected static Regex GetRegexFromPipedExpressions(string expr)
        {
            if (expr == null) return null;
            List<string> regexSegments = new List<string>();
            string[] segments = expr.Split('|');
            foreach (string segment in segments)
            {
                // Escape meta-characters and then replace * and ? with
                // their equivalent character classes in a regular expression
                string regex = Regex.Escape(segment).Replace(@"\*", ".*").Replace(@"\?", ".");
                // match from start to finish
                regexSegments.Add("^" + regex + "$");
            }
            return new Regex(string.Join("|", regexSegments), RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
        
        /// <summary>
        /// A file passes only when all six attribute rules pass. IgnoreFileAttributes skips every
        /// one of them.
        /// </summary>
        private static Boolean CheckFileAttributes(FilterConstruct filterConstruct, FileAttributes fileAttributes)
        {
            if (filterConstruct.IgnoreFileAttributes) return true;

            Boolean ret = true;

            Boolean readonlyOk = HasFileAttribute(fileAttributes, FileAttributes.ReadOnly, filterConstruct.Readonly);
            Boolean archiveOk = HasFileAttribute(fileAttributes, FileAttributes.Archive, filterConstruct.Archive);
            Boolean systemOk = HasFileAttribute(fileAttributes, FileAttributes.System, filterConstruct.System);
            Boolean hiddenOk = HasFileAttribute(fileAttributes, FileAttributes.Hidden, filterConstruct.Hidden);
            Boolean compressedOk = HasFileAttribute(fileAttributes, FileAttributes.Compressed, filterConstruct.Compressed);
            Boolean encryptedOk = HasFileAttribute(fileAttributes, FileAttributes.Encrypted, filterConstruct.Encrypted);

            ret = (readonlyOk && archiveOk && systemOk && hiddenOk && compressedOk && encryptedOk);

            return ret;
        }

        /// <summary>
        /// attributeValue 0 means the attribute is not checked, 1 requires the flag to be set, and
        /// 2 requires it to be clear. Any other nonzero value fails. For example, Hidden with value
        /// 2 on a hidden file returns false.
        /// </summary>
        private static Boolean HasFileAttribute(FileAttributes fileAttributes, FileAttributes attribute, Int32 attributeValue)
        {
            Boolean ret = true;

            if (attributeValue != 0)
            {
                ret = false;

                if ((fileAttributes & attribute) == attribute)
                {
                    if (attributeValue == 1) ret = true;
                }
                else
                {
                    if (attributeValue == 2) ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Passes when no older-than rule is set, or when the last write time is at or before
        /// OlderDateTime. CompareTo returns 1 only for a later time, so an equal time passes.
        /// </summary>
        private static Boolean IsOlderThan(FilterConstruct filterConstruct, DateTime modifiedDate)
        {
            if (filterConstruct.IsOlder == false) return true;

            int val = modifiedDate.CompareTo(filterConstruct.OlderDateTime);

            if (val == 1)
                return false;

            return true;
        }

        /// <summary>
        /// Passes when no newer-than rule is set, or when the last write time is strictly after
        /// NewerDateTime. For example, with NewerDateTime 10:00, a write at exactly 10:00 fails and
        /// one at 10:01 passes.
        /// </summary>
        private static Boolean IsNewerThan(FilterConstruct filterConstruct, DateTime modifiedDate)
        {
            if (filterConstruct.IsNewer == false) return true;

            int val = modifiedDate.CompareTo(filterConstruct.NewerDateTime);

            if (val == 1)
                return true;

            return false;
        }

    }
}
