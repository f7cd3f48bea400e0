/*
 * Sets file-system attributes on either files or folders picked by the activity's filter settings,
 * and can record one result row per item in a named dataset. ExecuteStep reads the binder, picks
 * file mode or folder mode, and calls GetFileList or GetOnlyFoldersList, which turn the source
 * path and filter options into a path list through FileFilter. For each path, the current
 * attributes and the attribute filter text go to InitFileAttributes, and its result is written
 * back. Progress climbs from 30 toward 85 as items are handled. The run ends by saving the dataset
 * and reporting when nothing matched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.File.Activities.File;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Binders.File;
using BelveNex.Plugins.File.Constructs;
using BelveNex.Resources.Plugins.File;
using BelveNex.Plugins.Types;
using BelveNex.Utilities.v10.Filter;

namespace BelveNex.Plugins.File.Runtime.Activities.File
{
    /// <summary>
    /// Marks this class as the runtime that executes SetAttributesActivity.
    /// </summary>
    [ActivityRuntime(Executes = typeof(SetAttributesActivity))]
    public class SetAttributesRuntime : FileRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            // args.Binder is expected to be a SetAttributesBinder, and every option used below is
            // read from it.
            SetAttributesBinder binder = args.Binder as SetAttributesBinder;
            FileModeOperation fileMode = binder.FileMode;
            string source = binder.RSource;
            string attributeFilter = binder.AttributeFilter;
            // Only ApplyToAll turns on the extra SetDirectoryAttributes call in folder mode; any
            // other ApplyType changes just each listed folder itself.
            bool applyToAll = (binder.ApplyType == FolderApplyType.ApplyToAll) ? true : false;
            string result = binder.ResultDataset;
            // Each handled item adds 1 until Progress reaches 85. With 70 files, the value hits 85
            // after the 55th file and stays there for the last 15.
            Progress = 30;
            DataSet dsResult;
            // The row table is built only when a dataset name was given. Its columns are source,
            // result, message and is-directory, in the order the CreateRow calls below fill them.
            // With no name, dsResult stays null, and every row add is guarded by the same name
            // check.
            if (!string.IsNullOrEmpty(result))
                dsResult = new DataSet(R.DsScourceColumn, R.DsResultColumn, R.DsMessageColumn, R.DsIsDirectoryColumn);
            else
                dsResult = null;
            // ssCount holds the number of matched files and dsCount the number of matched folders.
            // Only the count for the active mode is set, and a zero there raises the not-found
            // error after the loop.
            int ssCount = 0;
            int dsCount = 0;
            try
            {
                if (fileMode == FileModeOperation.File)
                {
                    source = GetInputSourcePath(source);
                    List<string> files = GetFileList(source, binder);
                    ssCount = files.Count;
                    foreach (string file in files)
                    {
                        FileConstruct fileConstruct;
                        // Abort is checked before each item, so cancellation takes effect between
                        // items, and items already handled keep their new attributes.
                        if (IsTaskAborting) throw new AmAbortException();
                        if (Progress < (decimal)85.0)
                        {
                            Progress += new decimal(1.0);
                        }
                        fileConstruct = new FileConstruct();
                        // Each item's record starts as a success and is marked as a file; this
                        // record is what the result row below reports.
                        fileConstruct.Result = Convert.ToInt32(FileError.Success);
                        fileConstruct.IsDirectory = false;
                        fileConstruct.Source = file;
                        Log(R.ActivityRunningSetFileAttribute, fileConstruct.Source);
                        if (fileConstruct.Result == Convert.ToInt32(FileError.Success))
                        {
                            try
                            {
                                // The attributes are read first and passed with the filter text to
                                // InitFileAttributes; its return value replaces the whole
                                // attribute set through File.SetAttributes.
                                FileInfo fInfo = new FileInfo(fileConstruct.Source);
                                System.IO.File.SetAttributes(fileConstruct.Source, InitFileAttributes(fInfo.Attributes, attributeFilter));
                            }
                            catch (UnauthorizedAccessException e)
                            {
                                // A permission failure on one file is handed to Muffle as a
                                // LowPermission ActivityException instead of propagating directly;
                                // other exceptions go to the outer handler.
                                Muffle(delegate { throw new ActivityException(FileError.LowPermission, e.Message); });
                            }
                            catch
                            {
                                throw;
                            }
                        }
                        if (!string.IsNullOrEmpty(result))
                        {
                            dsResult.Rows.Add(dsResult.CreateRow(fileConstruct.Source, fileConstruct.Result, fileConstruct.Error, fileConstruct.IsDirectory));
                        }
                    }
                }
                else
                {
                    // Folder mode resolves the source as a folder path, and its listing never
                    // descends into subfolders (see GetOnlyFoldersList).
                    source = GetInputSourceFolderPath(source);
                    List<string> directories = GetOnlyFoldersList(source, binder);
                    dsCount = directories.Count;
                    foreach (string directory in directories)
                    {
                        FileConstruct fileConstruct;
                        if (IsTaskAborting) throw new AmAbortException();
                        if (Progress < (decimal)85.0)
                        {
                            Progress += new decimal(1.0);
                        }
                        fileConstruct = new FileConstruct();
                        fileConstruct.Result = Convert.ToInt32(FileError.Success);
                        fileConstruct.IsDirectory = true;
                        fileConstruct.Source = directory;
                        Log(R.ActivityRunningSetFolderAttribute, fileConstruct.Source);
                        if (fileConstruct.Result == Convert.ToInt32(FileError.Success))
                        {
                            // Folder mode sets attributes on the folder itself; in apply-to-all
                            // mode SetDirectoryAttributes also sets them on everything inside.
                            DirectoryInfo dirInfo = new DirectoryInfo(fileConstruct.Source);
                            // The folder's own attributes are written before any recursion into
                            // its contents.
                            dirInfo.Attributes = InitFileAttributes(dirInfo.Attributes, attributeFilter);
                            if (applyToAll) SetDirectoryAttributes(dirInfo, attributeFilter);
                        }
                        if (!string.IsNullOrEmpty(result))
                        {
                            dsResult.Rows.Add(dsResult.CreateRow(fileConstruct.Source, fileConstruct.Result, fileConstruct.Error, fileConstruct.IsDirectory));
                        }
                    }
                }
                // Progress is pinned at 85 after the loop whatever the item count, so short and
                // long lists end at the same point.
                Progress = 85;
                if (!string.IsNullOrEmpty(result))
                {
                    // The dataset is saved before the empty-list check, so a named dataset is
                    // still created when the filter matched nothing.
                    CreateDataset(result, dsResult);
                }
                if (fileMode == FileModeOperation.File)
                {
                    // The not-found error goes through Muffle with FileNotFound in file mode and
                    // AffectedDirectoryNotFound in folder mode.
                    if (ssCount == 0)
                        Muffle(delegate { throw new ActivityException(FileError.FileNotFound, R.ErrorNoFilesFound); });
                }
                else
                {
                    if (dsCount == 0)
                        Muffle(delegate { throw new ActivityException(FileError.AffectedDirectoryNotFound, R.ErrorNoFoldersFound); });
                }
                Progress = 90;
            }
            catch (AmAbortException)
            {
                // Abort and BelveNex exceptions pass through unchanged. Any other exception, such
                // as an IOException from the attribute calls, is wrapped as an OperationFailed
                // ActivityException carrying the original message.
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
        /// Builds a FilterConstruct from the binder and lets FileFilter return the matching file
        /// paths. Matching is case-insensitive, and recursion follows IncludeSubFolders. The
        /// older/newer limits are parsed by Convert.ToDateTime, which throws FormatException on
        /// text it cannot parse; ExecuteStep then reports that as OperationFailed.
        /// </summary>
        private List<string> GetFileList(string inputPath, SetAttributesBinder binder)
        {
            List<string> fileList = new List<string>();
            FilterConstruct filterContruct;
            FileFilter filter;
            filterContruct = new FilterConstruct();
            filterContruct.Source = inputPath;
            filterContruct.MatchCase = false;
            filterContruct.ExcludeMask = binder.ExcludeMask;
            filterContruct.RegularExpression = binder.ExcludeRegularExpression;
            filterContruct.IsOlder = binder.HasIfOlderThan;
            if (filterContruct.IsOlder)
            {
                filterContruct.OlderDateTime = Convert.ToDateTime(binder.IfOlderThan.DateTimeExpression);
            }
            filterContruct.IsNewer = binder.HasIfNewerThan;
            if (filterContruct.IsNewer)
            {
                filterContruct.NewerDateTime = Convert.ToDateTime(binder.IfNewerThan.DateTimeExpression);
            }
            filterContruct.SubFolder = binder.IncludeSubFolders;
            // The six attribute conditions are copied into the filter only when the binder's
            // attribute filter text is non-empty; otherwise FilterConstruct keeps its own values
            // for them.
            if (!string.IsNullOrEmpty(binder.AttributesBinder.AttributeFilter))
            {
                filterContruct.Readonly = (int)binder.AttributesBinder.ReadOnly;
                filterContruct.Archive = (int)binder.AttributesBinder.Archive;
                filterContruct.System = (int)binder.AttributesBinder.System;
                filterContruct.Hidden = (int)binder.AttributesBinder.Hidden;
                filterContruct.Compressed = (int)binder.AttributesBinder.Compression;
                filterContruct.Encrypted = (int)binder.AttributesBinder.Encryption;
            }
            filter = new FileFilter();
            filter.StopExecution = false;
            fileList = filter.GetFileList(filterContruct);
            return fileList;
        }
        /// <summary>
        /// Builds the same filter as GetFileList, with two differences: SubFolder is always false,
        /// and FileFilter.GetOnlyFoldersList is called. The result therefore lists folders directly
        /// under the source path rather than files.
        /// </summary>
        private List<string> GetOnlyFoldersList(string inputPath, SetAttributesBinder binder)
        {
            List<string> fileList = new List<string>();
            FilterConstruct filterContruct;
            FileFilter filter;
            try
            {
                filterContruct = new FilterConstruct();
                filterContruct.Source = inputPath;
                filterContruct.MatchCase = false;
                filterContruct.ExcludeMask = binder.ExcludeMask;
                filterContruct.RegularExpression = binder.ExcludeRegularExpression;
                filterContruct.IsOlder = binder.HasIfOlderThan;
                if (filterContruct.IsOlder)
                {
                    filterContruct.OlderDateTime = Convert.ToDateTime(binder.IfOlderThan.DateTimeExpression);
                }
                filterContruct.IsNewer = binder.HasIfNewerThan;
                if (filterContruct.IsNewer)
                {
                    filterContruct.NewerDateTime = Convert.ToDateTime(binder.IfNewerThan.DateTimeExpression);
                }
                filterContruct.SubFolder = false;
                if (!string.IsNullOrEmpty(binder.AttributesBinder.AttributeFilter))
                {
                    filterContruct.Readonly = (int)binder.AttributesBinder.ReadOnly;
                    filterContruct.Archive = (int)binder.AttributesBinder.Archive;
                    filterContruct.System = (int)binder.AttributesBinder.System;
                    filterContruct.Hidden = (int)binder.AttributesBinder.Hidden;
                    filterContruct.Compressed = (int)binder.AttributesBinder.Compression;
                    filterContruct.Encrypted = (int)binder.AttributesBinder.Encryption;
                }
                filter = new FileFilter();
                filter.StopExecution = false;
                fileList = filter.GetOnlyFoldersList(filterContruct);
            }
            catch
            {
                throw;
            }
            return fileList;
        }
    }
}
