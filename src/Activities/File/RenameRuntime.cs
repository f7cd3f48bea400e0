/*
 * Renames files or folders for a workflow step, based on the binder's mode, source pattern and
 * destination. ExecuteStep resolves the paths, gets the matching items from GetFileList or
 * GetOnlyFoldersList, and handles each one through a FileConstruct that records source,
 * destination, result code and error. CheckFileOptions or CheckFolderOptions may mark an item as
 * failed, and only items still at NoError are moved. A target folder that already exists is filled
 * by CopyAll, which applies CheckFileOptions to every file, and the source is deleted only when
 * every item was copied. When a result dataset name is set, each handled item adds a row to one
 * shared five-column DataSet, which is then passed to CreateDataset.
 */
using System;
using System.Security;
using AM = BelveNex.Plugins.File.Actions;
using BelveNex.Utilities.v10.Filter;
using System.Collections.Generic;
using BelveNex.Utilities.v10;
using System.IO;
using R = BelveNex.Resources.Plugins.File.R;
using BelveNex.Plugins.Types;
using BelveNex.Plugins.Runtime;
using System.Diagnostics;
using BelveNex.Plugins.File.Constructs;
using BelveNex.Plugins.File.Binders.File;



namespace BelveNex.Plugins.File.Runtime.Activities.File
{
    /// <summary>
    /// Runtime for Rename File Activity
    /// </summary>
    [ActivityRuntimeAttribute(Executes = typeof(BelveNex.Plugins.File.Activities.File.RenameActivity))]
    public class RenameRuntime : FileRuntime
    {
        /// <summary>
        /// ExecuteStep is main entry for running Rename File Activity.
        /// </summary>
        /// <param name="args">execute args</param>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            // cast binder to typed reference so we don't have to cast each time.
            RenameBinder binder = args.Binder as RenameBinder;

            // Get common execution settings data.
            // Only one of the following mode will be applied.
            // 1. File mode - Rename file(s) 
            // 2. Folder mode - Rename folder
            AM.FileModeOperation fileMode = binder.FileMode;

            // These are the raw binder values. In file mode both are replaced by resolved paths.
            // In folder mode the source is resolved and a destination with no directory part is
            // joined to the current directory.
            string source = binder.RSource;
            string destination = binder.RDestination;
            string resultDatasetName = binder.ResultDataset;
            // Progress starts at 30, and each handled item adds 1 only while it is below 85, so
            // runs of 55 or more items all stop at 85. For example, 10 files end the loop at 40,
            // and the fixed step after the loops sets 85 either way.
            Progress = 30;

            // DataSet for result of file operation,
            // Persistence of Files dataset uses this 5 columns when user 
            // choose to save result.
            DataSet resultDataset;
            // The dataset exists only when a name is given. Every later row add checks the same
            // name, so the null dataset is never touched.
            if (!string.IsNullOrEmpty(resultDatasetName))
            {
                resultDataset = new DataSet(new string[]
                    {
                        "Source",
                        "Destination",
                        "Result",
                        "Message",
                        "IsDirectory"
                    });
            }
            else
            { 
                resultDataset = null; 
            }


            // These count the items matched in the active mode. A count of zero leads to the
            // NoFilesFound or NoFoldersFound error after the dataset is saved.
            int fileLength = 0, folderLength = 0;
            
            // Any exception that is neither an abort nor a BelveNexException leaves this block and
            // is rethrown as an ActivityException with code FileSystemFailed. This covers IO
            // errors from Move, Copy or Delete, and date text that Convert.ToDateTime cannot
            // parse.
            try
            {
                // Rename files
                if (fileMode == AM.FileModeOperation.File)
                {
                    // Get Source and Destination path
                    // Should return true in the following cases.
                    // 1.[Placeholder]:\path\*.*
                    // 2.[Placeholder]:\path\test???.bak
                    // 3.[Placeholder]:\path\*test???.bak
                    // 4.[Placeholder]:\path\????.??*?
                    // 5.*.txt
                    // 6.test?.ext
                    // 7.%systemroot%\*.?
                    source = GetInputSourcePath(source);
                    // The destination is resolved before GenerateOutputFileName. That method gets
                    // the resolved source, the matched file, this destination and the
                    // PreserveFolderStructure flag, and builds each target name from them.
                    destination = GetOutputDestinationPath(destination);

                    

                    // Get a list of files from input source path
                    List<string> fileList = GetFileList(source, binder);
                    // The count is taken before the loop, so the NoFilesFound check depends on
                    // what the filter matched, not on how many files were actually moved.
                    fileLength = fileList.Count;

                    // Abort is checked once per file. Files renamed before the abort stay renamed,
                    // and CreateDataset is not called for the run.
                    foreach (string file in fileList)
                    {
                        // Checks for abort
                        if (IsTaskAborting)
                            throw new AmAbortException();

                        // Do not increase progress anymore or it may exceed 100.
                        if (this.Progress < 85)
                            Progress = Progress + 1;

                        // Process file.
                        FileConstruct fileConstruct = new FileConstruct();
                        // Each item starts at NoError. Only CheckFileOptions or a caught
                        // UnauthorizedAccessException changes it, and the move runs only if the
                        // item is still at NoError afterwards.
                        fileConstruct.Result = AM.FileError.NoError;
                        fileConstruct.IsDirectory = false;
                        fileConstruct.Source = file;
                        fileConstruct.Destination = GenerateOutputFileName(source, file, destination, binder.PreserveFolderStructure);
                        Log(R.ActivityRunningFileRename, fileConstruct.Source, fileConstruct.Destination);
                        // The checks run against the computed destination before the file is
                        // moved. A failed check leaves the file where it was, apart from any
                        // attribute changes ToggleFileAttribute made inside the checks.
                        CheckFileOptions(binder, fileConstruct);

                        if (fileConstruct.Result == AM.FileError.NoError)
                        {
                            try
                            {
                                // There are three cases. With no destination, a plain Move runs.
                                // With a different existing destination, the file is copied over
                                // it and the source is deleted, because File.Move fails when the
                                // target exists. With names that differ only in case, for example
                                // Report.txt to REPORT.txt in the same folder, Move runs so the
                                // name's case changes.
                                if (!System.IO.File.Exists(fileConstruct.Destination))
                                {
                                    System.IO.File.Move(fileConstruct.Source, fileConstruct.Destination);
                                }
                                else
                                {
                                    // In case destination is same as source (just different case ie. case sensitivity issue) )
                                    if ( !fileConstruct.Source.ToLower().Equals(fileConstruct.Destination.ToLower()))
                                    {
                                        // Copying with overwrite true replaces the existing
                                        // destination, which CheckFileOptions has already allowed.
                                        System.IO.File.Copy(fileConstruct.Source, fileConstruct.Destination, true);
                                        // The source's attributes are reset to Normal before it is
                                        // deleted, because File.Delete throws
                                        // UnauthorizedAccessException on a read-only file.
                                        System.IO.File.SetAttributes(fileConstruct.Source, FileAttributes.Normal);
                                        System.IO.File.Delete(fileConstruct.Source);
                                    }
                                    else
                                    {
                                        // In case destination is same as source (just different case ie. case sensitivity issue) )
                                        System.IO.File.Move(fileConstruct.Source, fileConstruct.Destination);
                                    }
                                }
                            }
                            catch (UnauthorizedAccessException e)
                            {
                                // Only access errors become a per-item result. The item records
                                // AccessDenied with the system message, and the same failure is
                                // passed to Muffle as an ActivityException.
                                fileConstruct.Result = AM.FileError.AccessDenied;
                                fileConstruct.Error = e.Message;
                                Muffle(() => { throw new ActivityException(AM.FileError.AccessDenied, e.Message); });
                            }
                            catch
                            {
                                // Any other exception leaves the loop and reaches the outer
                                // handlers, so the remaining files are not processed.
                                throw;
                            }

                            // Reset archive flag for the destination file, once it is there
                            if (fileConstruct.Result == AM.FileError.NoError && System.IO.File.Exists(fileConstruct.Destination))
                            {
                                // The archive step runs only after a successful rename and only
                                // when the destination file exists. ToggleFileAttribute is then
                                // called with FileAttributes.Archive on it.
                                if (binder.ResetArchiveFlag)
                                {
                                    ToggleFileAttribute(fileConstruct.Destination, FileAttributes.Archive);
                                }
                            }
                        }

                        // A row is added for every matched file whatever its Result, so failed
                        // checks and access errors appear in the dataset with their Error text.
                        if (!string.IsNullOrEmpty(resultDatasetName))
                        {
                            resultDataset.Rows.Add(resultDataset.CreateRow(
                                    fileConstruct.Source,
                                    fileConstruct.Destination,
                                    fileConstruct.Result,
                                    fileConstruct.Error,
                                    fileConstruct.IsDirectory));
                        }

                    }
                }
                else // Rename folders
                {
                    // Get input source folder path
                    // Should return true in the following cases.
                    // 1. [Placeholder]:\path\*.*
                    // 2. [Placeholder]:\path\test???
                    // 3. [Placeholder]:\path\*test@#$%^_
                    source = GetInputSourceFolderPath(source);
                    // A bare new name stands in the current folder, as for Copy and Move.
                    if (string.IsNullOrEmpty(Path.GetDirectoryName(destination)))
                        destination = Path.Combine(Environment.CurrentDirectory, destination);

                    List<string> folderList = GetOnlyFoldersList(source, binder);
                    folderLength = folderList.Count;

                    foreach (string folder in folderList)
                    {
                        // Checks for abort
                        if (IsTaskAborting)
                            throw new AmAbortException();

                        // Do not increase progress anymore or it may exceed 100.
                        if (this.Progress < 85)
                            Progress = Progress + 1;

                        // Folder items use the same FileConstruct shape with IsDirectory true, so
                        // their rows go into the same table as file rows.
                        FileConstruct fileConstruct = new FileConstruct();
                        fileConstruct.Result = AM.FileError.NoError;
                        fileConstruct.IsDirectory = true;
                        fileConstruct.Source = folder;
                        // The last argument is fixed at true here, while the file branch passes
                        // the binder's PreserveFolderStructure value.
                        fileConstruct.Destination = GenerateOutputFolderName(source, folder, destination, true);
                        Log(R.ActivityRunningFolderRename, fileConstruct.Source, fileConstruct.Destination);

                        // CheckFolderOptions gets false as its first argument and may set a
                        // failure Result on the item before anything is moved.
                        CheckFolderOptions(false, fileConstruct);

                        if (fileConstruct.Result == AM.FileError.NoError)
                        {
                            // Directory.Move throws when the target exists, so an existing target
                            // is merged into instead. When the existing target matches the source
                            // ignoring case, nothing is moved and the item keeps NoError. An
                            // access error from Directory.Move is not caught per item and ends the
                            // run as FileSystemFailed.
                            if (!Directory.Exists(fileConstruct.Destination))
                            {
                                Directory.Move(fileConstruct.Source, fileConstruct.Destination);
                            }
                            else
                            {
                                // In case destination is same as source (just different case ie. case sensitivity issue) )
                                if (!fileConstruct.Source.ToLower().Equals(fileConstruct.Destination.ToLower()))
                                {
                                    // The rows CopyAll adds for merged files and subfolders go
                                    // into the table before this folder's own row.
                                    var sourceDir = new DirectoryInfo(fileConstruct.Source);
                                    var destinationDir = new DirectoryInfo(fileConstruct.Destination);

                                    // Merges the source tree into the existing folder, applying
                                    // the file overwrite rules to each file and adding rows for
                                    // each item to the same result table, and then removes the
                                    // source when every item was copied.
                                    if (CopyAll(sourceDir, destinationDir, binder, resultDatasetName, resultDataset))
                                        DeleteDirectory(fileConstruct.Source);
                                }
                            }
                        }

                        // The folder row's Result reflects only the folder check. Failures inside
                        // the merge show in the rows CopyAll added, and a merge that was not
                        // complete leaves the source folder in place.
                        if (!string.IsNullOrEmpty(resultDatasetName))
                        {
                            resultDataset.Rows.Add(resultDataset.CreateRow(
                                    fileConstruct.Source,
                                    fileConstruct.Destination,
                                    fileConstruct.Result,
                                    fileConstruct.Error,
                                    fileConstruct.IsDirectory));
                        }
                    }
                }

                // Progress is set to 85 after the loops so the step reaches the same value however
                // many items were handled, including none.
                Progress = 85;

                // The dataset is saved before the empty-match check, so a run that matched nothing
                // still passes an empty five-column table to CreateDataset.
                if (!string.IsNullOrEmpty(resultDatasetName))
                {
                    CreateDataset(resultDatasetName, resultDataset);
                }

                // check exception before completion

                if (fileMode == AM.FileModeOperation.File)
                {
                    // This counts matched files, so a run in which every file failed its checks
                    // does not reach this error.
                    if (fileLength == 0)
                    {
                        Muffle(() => { throw new ActivityException(AM.FileError.NoFilesFound, R.ErrorNoFilesFound); });
                    }
                }
                else
                {
                    if (folderLength == 0)
                    {
                        Muffle(() => { throw new ActivityException(AM.FileError.NoFoldersFound, R.ErrorNoFoldersFound); });
                    }
                }

                // Progress reaches 90 only when no exception left the block above.
                Progress = 90;
            }
            catch (AmAbortException)
            {
                // Abort and BelveNexException pass through unchanged and keep their own codes;
                // only the general catch below wraps.
                throw;
            }
            catch (BelveNexException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                // Only ex.Message is passed on, formatted into the FileSystemFailed resource text.
                throw new ActivityException(AM.FileError.FileSystemFailed, R.ErrorFileSystemFailed_f, ex.Message);
            }
        }



        /// <summary>
        /// Builds a FilterConstruct from the binder's exclude mask, exclusion regular expression,
        /// date limits, subfolder flag and attribute settings. It then returns the files that
        /// FileFilter matches under the resolved source path.
        /// </summary>
        private List<string>  GetFileList(string inputPath, RenameBinder binder)
        {

            List<string> fileList = new List<string>();

            FilterConstruct filter = new FilterConstruct();
            filter.Source = inputPath;
            // Matching against the pattern and mask ignores case.
            filter.MatchCase = false;
            filter.ExcludeMask = binder.ExcludeMask;
            filter.RegularExpression = binder.ExcludeRegularExpression;
            filter.IsOlder = binder.HasIfOlderThan;

            // The date limits are parsed with Convert.ToDateTime using the current culture. Text
            // it cannot parse throws FormatException, which ends the run as FileSystemFailed.
            if (filter.IsOlder)
            {
                filter.OlderDateTime = Convert.ToDateTime(binder.IfOlderThan.DateTimeExpression);
            }

            filter.IsNewer = binder.HasIfNewerThan;
            if (filter.IsNewer)
            {
                filter.NewerDateTime = Convert.ToDateTime(binder.IfNewerThan.DateTimeExpression);
            }

            // File attribute filter
            filter.SubFolder = binder.IncludeSubFolders;

            // Attribute settings are copied only when the binder's AttributeFilter text is
            // non-empty, and each is cast to int. Otherwise the FilterConstruct keeps whatever
            // values it already has for them.
            if (!string.IsNullOrEmpty(binder.AttributesBinder.AttributeFilter))
            {
                filter.Readonly = (int)binder.AttributesBinder.ReadOnly;
                filter.Archive = (int)binder.AttributesBinder.Archive;
                filter.System = (int)binder.AttributesBinder.System;
                filter.Hidden = (int)binder.AttributesBinder.Hidden;
                filter.Compressed = (int)binder.AttributesBinder.Compression;
                filter.Encrypted = (int)binder.AttributesBinder.Encryption;
            }

            fileList = new FileFilter { StopExecution = false }.GetFileList(filter);

            return fileList;
        }


        /// <summary>
        /// Applies the binder's overwrite rules to one file before it is written, based on whether
        /// its Destination exists. A failure sets the construct's Result and Error and is passed to
        /// Muffle. Once overwrite is allowed, checks after a failure still run unless Muffle
        /// throws, so a later failing check replaces an earlier Result.
        /// </summary>
        private void CheckFileOptions(RenameBinder binder, FileConstruct fileConstruct)
        {
            bool fileExists;

            // Existence is read once, so every check below uses the state from before any
            // attribute change.
            fileExists = System.IO.File.Exists(fileConstruct.Destination);

            // With overwrite off, an existing destination fails as FileAlreadyExist and a missing
            // one passes. In both cases no further check runs.
            if (!binder.OverwriteIfExist)
            {

                if (fileExists)
                {
                    fileConstruct.Result = AM.FileError.FileAlreadyExist;
                    fileConstruct.Error =string.Format(R.ErrorFileAlreadyExist_f, fileConstruct.Destination);
                    Muffle(() => { throw new ActivityException(AM.FileError.FileAlreadyExist, fileConstruct.Error); });
                }

                return;
            }

            // This rule requires the destination to exist already; a missing destination fails as
            // FileNotExist.
            if (binder.OverwriteIfAtDestination)
            {
                if (!fileExists)
                {
                    fileConstruct.Result = AM.FileError.FileNotExist;
                    fileConstruct.Error = string.Format(R.ErrorFileNotExistAtDestination_f, fileConstruct.Destination);
                    Muffle(() => { throw new ActivityException(AM.FileError.FileNotExist, fileConstruct.Error); });
                }
            }

            if (fileExists)
            {
                if (binder.OverwriteNewer)
                {
                    //To check the source is newer than the destination 
                    FileInfo FI = new FileInfo(fileConstruct.Destination);
                    FileInfo FS = new FileInfo(fileConstruct.Source);
                    // DateTime.Compare returns a negative value, zero or a positive value, and
                    // only a positive result, meaning the source was written later, passes. For
                    // example, source and destination both written at 10:00 give 0 and fail as
                    // FileNewer.
                    int compareResult = DateTime.Compare(FS.LastWriteTime, FI.LastWriteTime);

                    if (compareResult <= 0)
                    {
                        fileConstruct.Result = AM.FileError.FileNewer;
                        fileConstruct.Error = string.Format(R.ErrorFileIsNewerThanSource_f, fileConstruct.Destination);
                        Muffle(() => { throw new ActivityException(AM.FileError.FileNewer, fileConstruct.Error); });
                    }
                }

                // With OverwriteReadOnly set, ToggleFileAttribute is called with ReadOnly on the
                // destination even if an earlier check here has already failed the item.
                if (binder.OverwriteReadOnly)
                {
                   ToggleFileAttribute(fileConstruct.Destination, FileAttributes.ReadOnly);
                }
                else
                {
                    // Without that option, a destination with the ReadOnly bit fails as
                    // FileReadOnly. The mask isolates that one bit, so other attributes do not
                    // matter.
                    if ((System.IO.File.GetAttributes(fileConstruct.Destination) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        fileConstruct.Result = AM.FileError.FileReadOnly;
                        fileConstruct.Error = string.Format(R.ErrorFileIsReadOnly_f, fileConstruct.Destination);
                        Muffle(() => { throw new ActivityException(AM.FileError.FileReadOnly, fileConstruct.Error); });
                    }
                }

                // The hidden rule follows the same pattern as the read-only rule, using the Hidden
                // bit and OverwriteHidden.
                if (binder.OverwriteHidden)
                {
                    ToggleFileAttribute(fileConstruct.Destination, FileAttributes.Hidden);
                }
                else
                {
                    if ((System.IO.File.GetAttributes(fileConstruct.Destination) & FileAttributes.Hidden) == FileAttributes.Hidden)
                    {
                        fileConstruct.Result = AM.FileError.FileHidden;
                        fileConstruct.Error = string.Format(R.ErrorFileIsHidden_f, fileConstruct.Destination);
                        Muffle(() => { throw new ActivityException(AM.FileError.FileHidden, fileConstruct.Error); });
                    }
                }
            }
        }

        /// <summary>
        /// Gets a list of folders from a source path.
        /// </summary>
        /// <param name="inputPath"></param>
        /// <param name="binder"></param>
        /// <returns></returns>
        private List<string> GetOnlyFoldersList(string inputPath, RenameBinder binder)
        {
            // The list starts empty, and the catch only rethrows, so callers get either the
            // filter's list or the original exception.
            var folders = new List<string>();

            try
            {
                FilterConstruct filter = new FilterConstruct();
                filter.Source = inputPath;
                filter.MatchCase = false;

                filter.ExcludeMask = binder.ExcludeMask;
                filter.RegularExpression = binder.ExcludeRegularExpression;
                filter.IsOlder = binder.HasIfOlderThan;

                if (filter.IsOlder)
                {
                    filter.OlderDateTime = Convert.ToDateTime(binder.IfOlderThan.DateTimeExpression);
                }

                filter.IsNewer = binder.HasIfNewerThan;

                if (filter.IsNewer)
                {
                    filter.NewerDateTime = Convert.ToDateTime(binder.IfNewerThan.DateTimeExpression);
                }
                
                // File attribute filter
                filter.SubFolder = false;

                if (!string.IsNullOrEmpty(binder.AttributesBinder.AttributeFilter))
                {
                    filter.Readonly = (int)binder.AttributesBinder.ReadOnly;
                    filter.Archive = (int)binder.AttributesBinder.Archive;
                    filter.System = (int)binder.AttributesBinder.System;
                    filter.Hidden = (int)binder.AttributesBinder.Hidden;
                    filter.Compressed = (int)binder.AttributesBinder.Compression;
                    filter.Encrypted = (int)binder.AttributesBinder.Encryption;
                }

                // Subfolder search is forced off above, so only folders matched directly by the
                // source pattern are returned. The file branch instead follows IncludeSubFolders.
                folders = new FileFilter { StopExecution = false }.GetOnlyFoldersList(filter);
            }
            catch
            {
                throw;
            }
            
            return folders;
        }


        /// <summary>
        /// Recursively copies the source tree into the target, applying the same file checks as
        /// ExecuteStep and adding a row for each file and each subfolder when a dataset name is
        /// given. True when every file and subfolder was copied.
        /// </summary>
        private bool CopyAll(DirectoryInfo source, DirectoryInfo target, RenameBinder binder, string datasetName, DataSet resultDataset)
        {
            // A new instance is assigned for each file and each subfolder, so no two rows share
            // one.
            FileConstruct fileConstruct;

            // To determine whether copying file into itself,
            // We must factor in case-sensitivity. Hence use ToLower().
            if (source.FullName.ToLower() == target.FullName.ToLower())
            {
                // Copying a folder onto itself, ignoring case, returns false at once, so the
                // caller keeps the source.
                return false;
            }
            // This starts true and turns false on any failed file or subfolder, including ones
            // deeper in the tree.
            bool copiedAll = true;

            // Check if the target directory exists, if not, create it.
            if (Directory.Exists(target.FullName) == false)
            {
                // Ensures the target folder exists before files are copied into it.
                Directory.CreateDirectory(target.FullName);
            }

            // Copy each file into it's new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                // Abort is checked once per file. An abort leaves files already copied in place
                // and the source folder not deleted.
                if (IsTaskAborting)
                    throw new AmAbortException();

                // Each file keeps its own name inside the target folder.
                var destFile = Path.Combine(target.FullName, fi.Name);
                
                Log(R.ActivityRunningFileCopy, fi.FullName, destFile);

                // Process file.
                fileConstruct = new FileConstruct();
                fileConstruct.Result = AM.FileError.NoError;
                fileConstruct.IsDirectory = false;
                fileConstruct.Source = fi.FullName;
                // Destination is always a full path target file in source folder
                fileConstruct.Destination = destFile;
                // The same overwrite rules as a direct rename decide whether each merged file may
                // replace one already in the target.
                CheckFileOptions(binder, fileConstruct);

                if (fileConstruct.Result == AM.FileError.NoError)
                {
                    try
                    {
                        // CopyTo with overwrite true replaces an existing target file. The source
                        // file stays until the caller deletes the whole source folder.
                        fi.CopyTo(destFile, true);
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        fileConstruct.Result = AM.FileError.AccessDenied;
                        fileConstruct.Error = e.Message;
                        Muffle(() => { throw new ActivityException(AM.FileError.AccessDenied, e.Message); });
                    }
                    catch
                    {
                        throw;
                    }
                }
                // Any result other than NoError for this file makes the whole merge count as not
                // complete.
                copiedAll &= fileConstruct.Result == AM.FileError.NoError;

                if (!string.IsNullOrEmpty(datasetName))
                {
                    resultDataset.Rows.Add(resultDataset.CreateRow(
                            fileConstruct.Source,
                            fileConstruct.Destination,
                            fileConstruct.Result,
                            fileConstruct.Error,
                            fileConstruct.IsDirectory));
                }
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                // Process file.
                fileConstruct = new FileConstruct();
                fileConstruct.Result = AM.FileError.NoError;
                fileConstruct.IsDirectory = true;
                fileConstruct.Source = diSourceSubDir.FullName;
                fileConstruct.Destination = Path.Combine(target.FullName, diSourceSubDir.Name);
                // Each subfolder is checked before recursion, and its row is added before the rows
                // for anything inside it, so a parent always comes before its contents in the
                // dataset.
                CheckFolderOptions(false, fileConstruct);


                if (!string.IsNullOrEmpty(datasetName))
                {
                    resultDataset.Rows.Add(resultDataset.CreateRow(
                            fileConstruct.Source,
                            fileConstruct.Destination,
                            fileConstruct.Result,
                            fileConstruct.Error,
                            fileConstruct.IsDirectory));
                }


                // A subfolder that fails its check is skipped together with all its contents, and
                // the merge is marked as not complete.
                if (fileConstruct.Result == AM.FileError.NoError)
                {
                    // CreateSubdirectory returns the matching target folder, which the recursive
                    // call then fills.
                    DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                    // The compound &= always evaluates the recursive call, so later subfolders are
                    // still copied after an earlier failure; only the return value records that
                    // failure.
                    copiedAll &= CopyAll(diSourceSubDir, nextTargetSubDir, binder, datasetName, resultDataset);
                }
                else
                    copiedAll = false;
            }
            // Returns true only when every file and subfolder, at every depth, passed its checks
            // and was copied.
            return copiedAll;
        }


    }
}
