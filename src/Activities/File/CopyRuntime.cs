/*
 * Copies files, or whole folder trees, as one step of an activity, driven by options read from a
 * CopyBinder. In file mode it lists matching files through a FileFilter, checks each destination
 * in CheckFileOptions, copies the file and may set the Archive attribute. In folder mode it lists
 * the top-level folders, and CopyAll rebuilds each tree recursively, running the same per-file
 * checks. One DataSet is created only when a result dataset name is given; it is passed through
 * these methods, gets a row per item, and is published through CreateDataset. Refusals are stored
 * on a FileConstruct and handed to Muffle as ActivityExceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Binders.File;
using BelveNex.Plugins.File.Constructs;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Resources.Plugins.File;
using BelveNex.Utilities.v10.Filter;

namespace BelveNex.Plugins.File.Runtime.Activities.File
{
    /// <summary>
    /// The attribute ties this runtime to CopyActivity; ExecuteStep does the work and calls the
    /// private helpers below.
    /// </summary>
    [ActivityRuntime(Executes = typeof(BelveNex.Plugins.File.Activities.File.CopyActivity))]
    public class CopyRuntime : FileRuntime
    {
        /// <summary>
        /// FileMode picks one of two paths: FilesByFile copies a filtered list of single files, and
        /// any other mode copies folder trees. Each item gets a FileConstruct whose Result starts
        /// at NoError and is changed by checks or copy failures. An item is copied only while
        /// Result is still NoError, and its final Result and Error become a dataset row either way.
        /// </summary>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            CopyBinder binder = args.Binder as CopyBinder;
            FileModeOperation fileMode = binder.FileMode;
            // The raw binder paths are resolved inside the try by mode-specific helpers, so
            // inputPath and outputPath change meaning after that point.
            string inputPath = binder.RSource;
            string outputPath = binder.RDestination;
            string datasetName = binder.ResultDataset;
            // Progress starts at 30, gains one per top-level item while below 85, is set to 85
            // after the loop and to 90 at the end. With 60 files it reaches 85 after the 55th file
            // and stays there for the last five.
            Progress = 30;

            // resultDataset is null when no name is given. Every later use tests
            // IsNullOrEmpty(datasetName), so the name decides whether rows are kept. The five
            // columns match the argument order of every CreateRow call below.
            DataSet resultDataset;
            if (!string.IsNullOrEmpty(datasetName))
                resultDataset = new DataSet(new string[] {"Source", "Destination", "Result", "Message", "IsDirectory"});
            else
                resultDataset = null;

            // The counts are declared outside the branches because both are read after the loops
            // to report an empty source.
            int totalFiles = 0;
            int totalFolders = 0;

            try
            {
                if (fileMode == FileModeOperation.FilesByFile)
                {
                    // The resolved inputPath is also passed to GenerateOutputFileName, so each
                    // destination is built from it and not from the raw binder value.
                    inputPath = GetInputSourcePath(inputPath);
                    outputPath = GetOutputDestinationPath(outputPath);

                    // totalFiles counts files that passed the filter, not files copied, so a list
                    // where every file is refused still counts as found.
                    List<string> fileList = GetFileList(inputPath, binder);
                    totalFiles = fileList.Count;

                    foreach (string file in fileList)
                    {
                        // Abort is polled before each file, so an abort request stops the loop
                        // between copies.
                        if (IsTaskAborting)
                            throw new AmAbortException();

                        if (Progress < 85)
                        {
                            Progress += 1;
                        }

                        // Error is preset to Successful, so a copied file shows that text in the
                        // Message column. PreserveFolderStructure is passed through when the
                        // destination name is generated.
                        FileConstruct fileConstruct = new FileConstruct
                        {
                            Result = FileError.NoError,
                            IsDirectory = false,
                            Error = "Successful",
                            Source = file,
                            Destination = GenerateOutputFileName(inputPath, file, outputPath,
                                                                 binder.PreserveFolderStructure)
                        };
                        Log(R.ActivityRunningFileCopy, fileConstruct.Source, fileConstruct.Destination);

                        // Verify checkboxs and algorithms
                        try
                        {
                            // CheckFileOptions records refusals on the construct; any exception it
                            // raises goes to the catch below.
                            CheckFileOptions(binder, fileConstruct);
                        }
                        catch
                        {
                            // Before rethrowing, the current file's row is added and the dataset
                            // is published, so rows for files already handled survive the failed
                            // step. The row shows whatever Result and Error the construct held
                            // when the exception occurred.
                            if (!string.IsNullOrEmpty(datasetName))
                            {
                                resultDataset.Rows.Add(resultDataset.CreateRow(fileConstruct.Source,
                                                                               fileConstruct.Destination,
                                                                               fileConstruct.Result,
                                                                               fileConstruct.Error,
                                                                               fileConstruct.IsDirectory));
                                CreateDataset(datasetName, resultDataset);
                            }

                            throw;
                        }

                        // A file refused by a check is not copied but still falls through to get
                        // its row at the end of the loop.
                        if (fileConstruct.Result == FileError.NoError)
                        {
                            try
                            {
                                // Overwrite is always true because CheckFileOptions has already
                                // decided whether an existing destination may be replaced.
                                System.IO.File.Copy(fileConstruct.Source, fileConstruct.Destination, true);
                            }
                            catch (UnauthorizedAccessException e)
                            {
                                // The code and message are stored before Muffle is called, so if
                                // execution continues, this file's row reports the access failure
                                // rather than success.
                                fileConstruct.Result = FileError.AccessDeniedInSourceOrDestination;
                                fileConstruct.Error = e.Message;
                                Muffle(
                                    () =>
                                    {
                                        throw new ActivityException(FileError.AccessDeniedInSourceOrDestination,
                                                                    e.Message);
                                    });
                            }
                            catch
                            {
                                // Any other copy failure, such as an IOException, publishes the
                                // rows gathered so far, with this file's row still showing NoError
                                // and Successful, then rethrows for the outer handler.
                                if (!string.IsNullOrEmpty(datasetName))
                                {
                                    resultDataset.Rows.Add(resultDataset.CreateRow(fileConstruct.Source,
                                                                                   fileConstruct.Destination,
                                                                                   fileConstruct.Result,
                                                                                   fileConstruct.Error,
                                                                                   fileConstruct.IsDirectory));
                                    CreateDataset(datasetName, resultDataset);
                                }

                                throw;
                            }

                            // The copy may have been muffled after an access error, so the archive
                            // flag is touched only if the file was really copied there.
                            if (fileConstruct.Result == FileError.NoError && System.IO.File.Exists(fileConstruct.Destination))
                            {
                                // ToggleFileAttribute is given the destination path only; the
                                // source file is not touched here.
                                if (binder.ResetArchiveFlag)
                                {
                                    ToggleFileAttribute(fileConstruct.Destination, FileAttributes.Archive);
                                }
                            }
                        }

                        // Every file that reaches this point gets exactly one row, whether it was
                        // copied, refused by a check or denied access.
                        if (!string.IsNullOrEmpty(datasetName))
                        {
                            resultDataset.Rows.Add(resultDataset.CreateRow(fileConstruct.Source,
                                                                           fileConstruct.Destination,
                                                                           fileConstruct.Result,
                                                                           fileConstruct.Error,
                                                                           fileConstruct.IsDirectory));
                        }
                    }
                }
                else
                {
                    // Folder mode resolves the paths with the folder variants of the helpers and
                    // copies whole trees instead of single files.
                    inputPath = GetInputSourceFolderPath(inputPath);
                    outputPath = GetOutputDestinationFolderPath(outputPath);

                    // totalFolders counts only the folders returned by the listing; their contents
                    // are handled by CopyAll and are not counted here.
                    List<string> folderList = GetOnlyFoldersList(inputPath, binder);
                    totalFolders = folderList.Count;

                    foreach (string folder in folderList)
                    {
                        if (IsTaskAborting)
                            throw new AmAbortException();

                        // Progress advances once per top-level folder, not per file inside it, so
                        // one large folder moves it by a single step.
                        if (Progress < 85)
                        {
                            Progress += 1;
                        }

                        FileConstruct folderConstruct = new FileConstruct
                        {
                            Result = FileError.NoError,
                            IsDirectory = true,
                            Source = folder,
                            Destination = GenerateOutputFolderName(inputPath, folder, outputPath,
                                                                   true)
                        };
                        Log(R.ActivityRunningFolderCopy, folderConstruct.Source, folderConstruct.Destination);

                        // CheckFolderOptions receives only the merge flag. If it leaves Result at
                        // NoError the tree is copied; otherwise the folder is skipped but still
                        // recorded.
                        CheckFolderOptions(binder.MergeIfFolderExist, folderConstruct);
                        if (folderConstruct.Result == FileError.NoError)
                        {
                            // DirectoryInfo only wraps the paths; CopyAll creates the destination
                            // directory when it is missing.
                            DirectoryInfo source = new DirectoryInfo(folderConstruct.Source);
                            DirectoryInfo destination = new DirectoryInfo(folderConstruct.Destination);

                            CopyAll(source, destination, binder, datasetName, resultDataset);
                        }

                        // The top-level folder's row is added after CopyAll returns, so in the
                        // dataset it follows the rows of everything copied inside it.
                        if (!string.IsNullOrEmpty(datasetName))
                        {
                            resultDataset.Rows.Add(resultDataset.CreateRow(folderConstruct.Source,
                                                                           folderConstruct.Destination,
                                                                           folderConstruct.Result,
                                                                           folderConstruct.Error,
                                                                           folderConstruct.IsDirectory));
                        }
                    }
                }

                // On the normal path the dataset is published once, here.
                Progress = 85;
                if (!string.IsNullOrEmpty(datasetName))
                {
                    CreateDataset(datasetName, resultDataset);
                }

                // An empty source is reported only after publishing, so a dataset with zero rows
                // still exists under the given name when Muffle runs.
                if (fileMode == FileModeOperation.FilesByFile)
                {
                    if (totalFiles == 0)
                    {
                        Muffle(() => { throw new ActivityException(FileError.NoFilesFound, R.ErrorNoFilesFound); });
                    }
                }
                else
                {
                    if (totalFolders == 0)
                    {
                        Muffle(() => { throw new ActivityException(FileError.NoDirectoriesFound, R.ErrorNoFoldersFound); });
                    }
                }

                Progress = 90;
            }
            catch (AmAbortException)
            {
                // Aborts and BelveNex's own exceptions pass through unchanged. Anything else, such
                // as a bad date format from Convert.ToDateTime, becomes FileSystemFailure.
                throw;
            }
            catch (BelveNexException)
            {
                throw;
            }
            catch (Exception e)
            {
                // The caught message is inserted into the formatted resource string, so every
                // unexpected failure carries the single FileSystemFailure code.
                throw new ActivityException(FileError.FileSystemFailure, R.ErrorFileSystemFailed_f, e.Message);
            }
        }

        #region Private Methods

        /// <summary>
        /// Copies the binder's filter options into a FilterConstruct, with MatchCase off and
        /// SubFolder taken from IncludeSubFolders, and lets FileFilter produce the list of file
        /// paths.
        /// </summary>
        private List<string> GetFileList(string inputPath, CopyBinder binder)
        {
            List<string> fileList = new List<string>();

            FilterConstruct sourceFilter = new FilterConstruct();

            sourceFilter.Source = inputPath;
            sourceFilter.MatchCase = false;
            sourceFilter.ExcludeMask = binder.ExcludeMask;
            sourceFilter.RegularExpression = binder.ExcludeRegularExpression;
            sourceFilter.IsOlder = binder.HasIfOlderThan;
            if (sourceFilter.IsOlder)
            {
                // When the expression is text, Convert.ToDateTime parses it with the current
                // culture, so a string accepted on one machine can raise FormatException on
                // another; ExecuteStep then wraps that exception.
                sourceFilter.OlderDateTime = Convert.ToDateTime(binder.IfOlderThan.DateTimeExpression);
            }

            sourceFilter.IsNewer = binder.HasIfNewerThan;
            if (sourceFilter.IsNewer)
            {
                sourceFilter.NewerDateTime = Convert.ToDateTime(binder.IfNewerThan.DateTimeExpression);
            }

            sourceFilter.SubFolder = binder.IncludeSubFolders;
            // The six attribute settings are copied, each cast to int, only when an attribute
            // filter string is present; otherwise they keep FilterConstruct's defaults.
            if (!string.IsNullOrEmpty(binder.AttributesBinder.AttributeFilter))
            {
                sourceFilter.Readonly = (int) binder.AttributesBinder.ReadOnly;
                sourceFilter.Archive = (int) binder.AttributesBinder.Archive;
                sourceFilter.System = (int) binder.AttributesBinder.System;
                sourceFilter.Hidden = (int) binder.AttributesBinder.Hidden;
                sourceFilter.Compressed = (int) binder.AttributesBinder.Compression;
                sourceFilter.Encrypted = (int) binder.AttributesBinder.Encryption;
            }

            FileFilter fileFilter = new FileFilter {StopExecution = false};

            // The list allocated above is replaced by the filter's result.
            fileList = fileFilter.GetFileList(sourceFilter);

            return fileList;
        }

        /// <summary>
        /// Decides whether a file may be copied to its destination. A refusal is stored as a Result
        /// code plus formatted Error on the construct and passed to Muffle as an ActivityException.
        /// Destination existence is read once at the start and used by every branch.
        /// </summary>
        private void CheckFileOptions(CopyBinder binder, FileConstruct fileConstruct)
        {
            bool destinationExists = System.IO.File.Exists(fileConstruct.Destination);
            // With overwrite off, existence is the only test. A missing destination stays NoError
            // and is copied as new, an existing one is refused, and the newer, read-only and
            // hidden checks never run.
            if (!binder.OverwriteIfExist)
            {
                if (destinationExists)
                {
                    fileConstruct.Result = FileError.FileAlreadyExist;
                    fileConstruct.Error = string.Format(R.ErrorFileAlreadyExist_f, fileConstruct.Destination);
                    Muffle(() =>
                               {
                                   throw new ActivityException(FileError.FileAlreadyExist, fileConstruct.Error);
                               });
                }
            }
            else
            {
                // OverwriteIfAtDestination restricts copying to replacing files that already
                // exist; a missing destination is refused with NoFileAtDestination rather than
                // created.
                if (binder.OverwriteIfAtDestination)
                {
                    if (!destinationExists)
                    {
                        fileConstruct.Result = FileError.NoFileAtDestination;
                        fileConstruct.Error = string.Format(R.ErrorFileNotExistAtDestination_f,
                                                            fileConstruct.Destination);
                        Muffle(() =>
                                   {
                                       throw new ActivityException(FileError.NoFileAtDestination, fileConstruct.Error);
                                   });
                    }
                }

                // The checks below run one after another without returning, so when several fail,
                // the last sets the Result and Error kept in the row. For example, a destination
                // that is both newer and hidden ends as FileIsHidden.
                if (destinationExists)
                {
                    if (binder.OverwriteNewer)
                    {
                        FileInfo destinationFile = new FileInfo(fileConstruct.Destination);
                        FileInfo sourceFile = new FileInfo(fileConstruct.Source);

                        // Compare returns zero or less when the source is older than or equal to
                        // the destination, so only a strictly newer source is copied. If both were
                        // written at 10:00 the result is 0 and the file is refused as FileIsNewer.
                        int resultCompare = DateTime.Compare(sourceFile.LastWriteTime, destinationFile.LastWriteTime);
                        if (resultCompare <= 0)
                        {
                            fileConstruct.Result = FileError.FileIsNewer;
                            fileConstruct.Error = string.Format(R.ErrorFileIsNewerThanSource_f,
                                                                fileConstruct.Destination);
                            Muffle(() =>
                                       {
                                           throw new ActivityException(FileError.FileIsNewer, fileConstruct.Error);
                                       });
                        }
                    }

                    // With OverwriteReadOnly set, ToggleFileAttribute is called for ReadOnly on
                    // the destination before any copy, even when an earlier check here has already
                    // refused the file.
                    if (binder.OverwriteReadOnly)
                    {
                        ToggleFileAttribute(fileConstruct.Destination, FileAttributes.ReadOnly);
                    }
                    else
                    {
                        // The flag is tested with a bitwise AND because a file's attributes
                        // combine several flags, such as ReadOnly together with Archive.
                        if ((System.IO.File.GetAttributes(fileConstruct.Destination) & FileAttributes.ReadOnly) ==
                            FileAttributes.ReadOnly)
                        {
                            fileConstruct.Result = FileError.FileIsReadOnly;
                            fileConstruct.Error = string.Format(R.ErrorFileIsReadOnly_f, fileConstruct.Destination);
                            Muffle(() =>
                                       {
                                           throw new ActivityException(FileError.FileIsReadOnly, fileConstruct.Error);
                                       });
                        }
                    }

                    // Hidden follows the same pattern as ReadOnly: the option chooses between
                    // calling ToggleFileAttribute and refusing the file as FileIsHidden.
                    if (binder.OverwriteHidden)
                    {
                        ToggleFileAttribute(fileConstruct.Destination, FileAttributes.Hidden);
                    }
                    else
                    {
                        if ((System.IO.File.GetAttributes(fileConstruct.Destination) & FileAttributes.Hidden) ==
                            FileAttributes.Hidden)
                        {
                            fileConstruct.Result = FileError.FileIsHidden;
                            fileConstruct.Error = string.Format(R.ErrorFileIsHidden_f, fileConstruct.Destination);
                            Muffle(() =>
                                       {
                                           throw new ActivityException(FileError.FileIsHidden, fileConstruct.Error);
                                       });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the same filter as GetFileList from the mask, expression, date and attribute
        /// options, but asks FileFilter for folders instead of files.
        /// </summary>
        private List<string> GetOnlyFoldersList(string inputPath, CopyBinder binder)
        {
            List<string> folderList = new List<string>();

            try
            {
                FilterConstruct sourceFilter = new FilterConstruct
                {
                    Source = inputPath,
                    MatchCase = false,
                    ExcludeMask = binder.ExcludeMask,
                    RegularExpression = binder.ExcludeRegularExpression,
                    IsOlder = binder.HasIfOlderThan,
                };

                if (sourceFilter.IsOlder)
                {
                    sourceFilter.OlderDateTime = Convert.ToDateTime(binder.IfOlderThan.DateTimeExpression);
                }

                sourceFilter.IsNewer = binder.HasIfNewerThan;
                if (sourceFilter.IsNewer)
                {
                    sourceFilter.NewerDateTime = Convert.ToDateTime(binder.IfNewerThan.DateTimeExpression);
                }

                // SubFolder is forced off whatever IncludeSubFolders says; CopyAll walks the
                // contents of each returned folder itself.
                sourceFilter.SubFolder = false;

                if (!string.IsNullOrEmpty(binder.AttributesBinder.AttributeFilter))
                {
                    sourceFilter.Readonly = (int)binder.AttributesBinder.ReadOnly;
                    sourceFilter.Archive = (int)binder.AttributesBinder.Archive;
                    sourceFilter.System = (int)binder.AttributesBinder.System;
                    sourceFilter.Hidden = (int)binder.AttributesBinder.Hidden;
                    sourceFilter.Compressed = (int)binder.AttributesBinder.Compression;
                    sourceFilter.Encrypted = (int)binder.AttributesBinder.Encryption;
                }

                FileFilter fileFilter = new FileFilter { StopExecution = false };

                folderList = fileFilter.GetOnlyFoldersList(sourceFilter);
            }
            catch
            {
                // Listing errors reach ExecuteStep's handlers exactly as they were raised.
                throw;
            }

            return folderList;
        }

        /// <summary>
        /// Recreates source under target. It creates target if missing, copies each file under the
        /// same CheckFileOptions rules as file mode, and recurses into each subfolder that passes
        /// CheckFolderOptions. When datasetName is set, rows go into the shared resultDataset as
        /// items are handled.
        /// </summary>
        private void CopyAll(DirectoryInfo source, DirectoryInfo target, CopyBinder binder, string datasetName, DataSet resultDataset)
            //Copy all files and subfolders recursively
        {
            // Paths are compared after ToLower, so C:\Data and c:\data count as the same folder,
            // and nothing is copied or recorded for it.
            if (source.FullName.ToLower() == target.FullName.ToLower())
            {
                return;
            }

            // Check if the target directory exists, if not, create it.
            if (Directory.Exists(target.FullName) == false)
            {
                Directory.CreateDirectory(target.FullName);
            }

            // With OnlyFolderStructure set, files are skipped but the subfolder loop still runs,
            // so the tree is recreated without files.
            if (!binder.OnlyFolderStructure)
            {
                // Copy each file into it's new directory.
                foreach (FileInfo fi in source.GetFiles())
                {
                    // Abort is polled before each file; the subfolder loop below does not poll it.
                    if (IsTaskAborting)
                        throw new AmAbortException();

                    // Each file keeps its name and lands directly in target. GetFiles is called
                    // with no pattern, so every file in the folder is considered, subject only to
                    // the option checks.
                    string destinationFile = System.IO.Path.Combine(target.FullName, fi.Name);
                    Log(R.ActivityRunningFileCopy, fi.FullName, destinationFile);

                    FileConstruct fileConstruct = new FileConstruct
                    {
                        Result = FileError.NoError,
                        IsDirectory = false,
                        Source = fi.FullName,
                        Destination = destinationFile

                    };

                    // Verify checkboxs and algorithms
                    CheckFileOptions(binder, fileConstruct);
                    // CheckFileOptions is not wrapped in a try here, so an exception from it
                    // leaves CopyAll without first publishing the partial dataset, unlike the
                    // file-mode loop.
                    if (fileConstruct.Result == FileError.NoError)
                    {
                        try
                        {
                            // overwrite is true for the same reason as in file mode: refusals have
                            // already kept this call from running.
                            fi.CopyTo(destinationFile, overwrite: true);
                        }
                        catch (UnauthorizedAccessException e)
                        {
                            fileConstruct.Result = FileError.AccessDeniedInSourceOrDestination;
                            fileConstruct.Error = e.Message;
                            Muffle(
                                () =>
                                    {
                                        throw new
                                            ActivityException(FileError.AccessDeniedInSourceOrDestination, e.Message);
                                    });
                        }
                        catch
                        {
                            // Other failures rethrow before this file's row is added.
                            throw;
                        }
                    }

                    if (!string.IsNullOrEmpty(datasetName))
                    {
                        resultDataset.Rows.Add(resultDataset.CreateRow(fileConstruct.Source,
                                                                       fileConstruct.Destination,
                                                                       fileConstruct.Result,
                                                                       fileConstruct.Error,
                                                                       fileConstruct.IsDirectory));
                    }
                }
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo subdirectory in source.GetDirectories())
            {
                // Each subfolder's row is added before its contents are copied, so a nested folder
                // appears ahead of its files in the dataset, the reverse of the top-level order in
                // ExecuteStep.
                FileConstruct folderConstruct = new FileConstruct
                {
                    Result = FileError.NoError,
                    IsDirectory = true,
                    Source = subdirectory.FullName,
                    Destination = System.IO.Path.Combine(target.FullName, subdirectory.Name)
                };

                CheckFolderOptions(binder.MergeIfFolderExist, folderConstruct);
                if (!string.IsNullOrEmpty(datasetName))
                {
                    resultDataset.Rows.Add(resultDataset.CreateRow(folderConstruct.Source,
                                                                   folderConstruct.Destination,
                                                                   folderConstruct.Result,
                                                                   folderConstruct.Error,
                                                                   folderConstruct.IsDirectory));
                }

                // A refused subfolder is skipped together with everything under it.
                if (folderConstruct.Result == FileError.NoError)
                {
                    // CreateSubdirectory returns the DirectoryInfo passed down; since the
                    // directory now exists, the recursive call's existence check finds it and
                    // creates nothing.
                    DirectoryInfo nextTargetSubDir =
                        target.CreateSubdirectory(subdirectory.Name);
                    CopyAll(subdirectory, nextTargetSubDir, binder, datasetName, resultDataset);
                }
            }
        }
        #endregion
    }
}
