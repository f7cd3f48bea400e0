/*
 * Moves the files or folders that the move binder selects to a destination, and can publish one
 * result row per item, including every item a folder merge touches, as a named dataset.
 * ExecuteStep resolves the source and destination, lists items through GetFileList or
 * GetOnlyFoldersList, and for each item builds the target path, applies the overwrite rules and
 * then moves it. CheckFileOptions applies those rules to one file by replacing the construct's
 * Result code, and each caller goes on only while the code it set is unchanged. When a target
 * folder already exists, CopyAll copies the tree recursively under the same rules, and the source
 * folder is deleted only when every item was copied. Abort checks, progress from 30 to 90, and
 * wrapping of unexpected errors as FileSystemGetFailed surround the whole run.
 */
namespace BelveNex.Plugins.File.Runtime.Activities.File
{
    using BelveNex.Plugins.File.Actions;
    using BelveNex.Plugins.File.Binders.File;
    using BelveNex.Plugins.File.Constructs;
    using BelveNex.Plugins.Runtime;
    using BelveNex.Plugins.Types;
    using BelveNex.Resources.Plugins.File;
    using BelveNex.Utilities.v10.Filter;
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// A runtime class of the move activity.
    /// </summary>
    [ActivityRuntimeAttribute(Executes = typeof(BelveNex.Plugins.File.Activities.File.MoveActivity))]
    public class MoveRuntime : FileRuntime
    {
        /// <summary>
        ///  Executes the move runtime activity.
        /// </summary>
        /// <param name="args">Specifies the argument used for the runtime execution.</param>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            // Settings are read here, before the try block. The `as` cast yields null for a binder
            // of any other type.
            MoveBinder moveBinder = args.Binder as MoveBinder;

            FileModeOperation fileMode = moveBinder.FileMode;

            string inputPath = moveBinder.RSource;
            string outputPath = moveBinder.RDestination;
            string datasetName = moveBinder.ResultDataset;

            // Progress gains one per top-level item until it reaches 85. CopyAll does not advance
            // it, so a large merge leaves it unchanged.
            this.Progress = 30;

            DataSet resultDataset;
            // Columns are Source, Destination, Result, Message and IsDirectory. Every CreateRow
            // call in this class passes its values in that order.
            if (!string.IsNullOrEmpty(datasetName))
                resultDataset = new DataSet("Source", "Destination", "Result", "Message", "IsDirectory");
            else
                resultDataset = null;

            int fileCount = 0; int folderCount = 0;
            try
            {
                if (fileMode == FileModeOperation.File)
                {
                    inputPath = GetInputSourcePath(inputPath);
                    // The destination root is resolved once and reused for every file;
                    // GenerateOutputFileName builds each file's own target from it.
                    outputPath = GetOutputDestinationPath(outputPath);

                    List<string> filePathList = GetFileList(inputPath, moveBinder);
                    fileCount = filePathList.Count;

                    foreach (var filePath in filePathList)
                    {
                        if (this.IsTaskAborting)
                            throw new AmAbortException();

                        if (this.Progress < 85)
                        {
                            this.Progress += 1;
                        }

                        FileConstruct fileConstruct = new FileConstruct();
                        fileConstruct.Result = FileError.FileMove;
                        fileConstruct.IsDirectory = false;
                        fileConstruct.Source = filePath; 
                        // The target comes from the resolved input root, the file's path and the
                        // output root, and PreserveFolderStructure is passed on to
                        // GenerateOutputFileName.
                        fileConstruct.Destination = GenerateOutputFileName(inputPath, filePath, outputPath, moveBinder.PreserveFolderStructure);

                        this.Log(R.ActivityRunningFileMove, fileConstruct.Source, fileConstruct.Destination);

                        // CheckFileOptions may replace the FileMove code with a refusal code. Only
                        // an unchanged code lets the move go ahead, and a refused file still gets
                        // its row below.
                        CheckFileOptions(moveBinder, fileConstruct);
                        if (fileConstruct.Result == FileError.FileMove)
                        {
                            try
                            {
                                // File.Move throws when the target already exists. An existing
                                // target, which CheckFileOptions has already allowed to be
                                // overwritten, is therefore replaced by a copy with overwrite,
                                // followed by deleting the source.
                                if (!File.Exists(fileConstruct.Destination))
                                {
                                    File.Move(fileConstruct.Source, fileConstruct.Destination);
                                }
                                else
                                {
                                    // Paths that are equal apart from letter case count as the
                                    // same file. Nothing is copied or deleted, and the row still
                                    // reports FileMove.
                                    if (!fileConstruct.Source.ToLower().Equals(fileConstruct.Destination.ToLower()))
                                    {
                                        File.Copy(fileConstruct.Source, fileConstruct.Destination, true);
                                        // Remove Attributes of a file
                                        File.SetAttributes(fileConstruct.Source, System.IO.FileAttributes.Normal);
                                        // The source is removed only after the copy has succeeded.
                                        // If the copy throws, the source stays in place.
                                        File.Delete(fileConstruct.Source);
                                    }
                                }
                            }
                            catch (System.UnauthorizedAccessException e)
                            {
                                // Muffle decides whether the permission error is raised or
                                // suppressed; if it is suppressed, the item's row shows the error
                                // and processing goes on with the next item.
                                fileConstruct.Result = FileError.FilePermissionFailed;
                                fileConstruct.Error = e.Message;
                                this.Muffle(() =>
                                {
                                    throw new ActivityException(FileError.FilePermissionFailed, e.Message);
                                });
                            }
                            catch
                            {
                                // Exceptions other than permission failures end the loop and are
                                // handled by the outer catch.
                                throw;
                            }

                            //Reset Specified Attribute of a file that was moved
                            if (fileConstruct.Result == FileError.FileMove && File.Exists(fileConstruct.Destination))
                            {
                                // The archive reset runs only for files still marked FileMove
                                // whose target now exists. That includes the same-path case, where
                                // nothing was moved.
                                if (moveBinder.ResetArchiveFlag)
                                {
                                    this.ToggleFileAttribute(fileConstruct.Destination, FileAttributes.Archive);
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty(datasetName))
                        {
                                resultDataset.Rows.Add(resultDataset.CreateRow(fileConstruct.Source, fileConstruct.Destination,
                                 fileConstruct.Result, fileConstruct.Error, fileConstruct.IsDirectory));
                        }
                    }
                }
                else //Folder
                {
                    inputPath = GetInputSourceFolderPath(inputPath);
                    // GetOutputDestinationFolderPath resolves the destination root for folders,
                    // and each folder's own target comes from GenerateOutputFolderName.
                    outputPath = GetOutputDestinationFolderPath(outputPath);

                    // This folder listing fixes SubFolder to false whatever IncludeSubFolders
                    // says, and each listed folder is moved together with everything inside it.
                    List<string> folderPathList = GetOnlyFoldersList(inputPath, moveBinder);

                    folderCount = folderPathList.Count;

                    foreach (var folderPath in folderPathList)
                    {
                        if (this.IsTaskAborting)
                            throw new AmAbortException();

                        if (this.Progress < 85)
                        {
                            this.Progress += 1;
                        }

                        FileConstruct fileConstruct = new FileConstruct();
                        fileConstruct.Result = FileError.FileMove;
                        // Folders share the FileMove success code with files; IsDirectory tells
                        // the rows apart.
                        fileConstruct.IsDirectory = true;
                        fileConstruct.Source = folderPath;
                        fileConstruct.Destination = GenerateOutputFolderName(inputPath, folderPath, outputPath, moveBinder.PreserveFolderStructure);

                        this.Log(R.ActivityRunningFolderMove, fileConstruct.Source, fileConstruct.Destination);

                        // CheckFolderOptions is given MergeIfFolderExist and the construct, and it
                        // may replace the FileMove code. The per-file overwrite rules are not
                        // applied to the folder itself.
                        CheckFolderOptions(moveBinder.MergeIfFolderExist, fileConstruct);
                        if (fileConstruct.Result == FileError.FileMove)
                        {
                            // With no existing target, Directory.Move moves the whole folder in
                            // one step. Exceptions in this branch are not caught per item, so they
                            // reach the outer handler and end the run.
                            if (!Directory.Exists(fileConstruct.Destination))
                            {
                                Directory.Move(fileConstruct.Source, fileConstruct.Destination);
                            }
                            else
                            {
                                // This is the same case-insensitive same-path test as for files: a
                                // folder whose target differs only in letter case is left alone.
                                if (!fileConstruct.Source.ToLower().Equals(fileConstruct.Destination.ToLower()))
                                {
                                    //Copy folder and its entire content
                                    DirectoryInfo diSource = new DirectoryInfo(fileConstruct.Source);
                                    DirectoryInfo diTarget = new DirectoryInfo(fileConstruct.Destination);

                                    // The merge recurses with the same overwrite and attribute
                                    // rules as single files, and it adds its own per-file and
                                    // per-subfolder rows to the result table ahead of this
                                    // folder's row.
                                    //Delete Directory if previous copy is successful: a refused or
                                    //failed item keeps the source
                                    if (CopyAll(diSource, diTarget, moveBinder, datasetName, resultDataset))
                                        FileRuntime.DeleteDirectory(fileConstruct.Source);
                                }
                            }
                        }

                        // The folder's Result reflects only CheckFolderOptions. Whether CopyAll
                        // copied everything shows in the content rows and in whether the source
                        // folder remains.
                        if (!string.IsNullOrEmpty(datasetName))
                        {
                            resultDataset.Rows.Add(resultDataset.CreateRow(fileConstruct.Source, fileConstruct.Destination,
                                fileConstruct.Result, fileConstruct.Error, fileConstruct.IsDirectory));
                        }
                    }
                }
                // The dataset is published before the empty-selection check, so a run that matched
                // nothing still creates it, with no rows.
                this.Progress = 85;
                if (!string.IsNullOrEmpty(datasetName))
                {
                    this.CreateDataset(datasetName, resultDataset);
                }

                if (fileMode == FileModeOperation.File)
                {
                    // An empty selection goes to Muffle as FileListAvailable, or as
                    // DirectoryListAvailable in folder mode, after the dataset already exists.
                    if (fileCount == 0)
                    {
                        this.Muffle(() =>
                        {
                            throw new ActivityException(FileError.FileListAvailable, R.ErrorNoFilesFound);
                        });
                    }
                }
                else
                {
                    if (folderCount == 0)
                    {
                        this.Muffle(() =>
                        {
                            throw new ActivityException(FileError.DirectoryListAvailable, R.ErrorNoFoldersFound);
                        });
                    }
                }

                this.Progress = 90;
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (BelveNexException)
            {
                throw;
            }
            catch (Exception x)
            {
                // Anything other than abort and BelveNex exceptions, including a date that cannot
                // be converted while listing, becomes one FileSystemGetFailed error that carries
                // the original message.
                throw new ActivityException(FileError.FileSystemGetFailed, R.ErrorFileSystemFailed_f, x.Message);
            }
        }

        /// <summary>
        /// Gets the files of the specified path.
        /// </summary>
        /// <param name="inputPath">The input path to get the files.</param>
        /// <returns>The list of files of the input path.</returns>
        private List<string> GetFileList(string inputPath, MoveBinder binder)
        {
            // This empty list is replaced by the filter engine's result.
            List<string> fileList = new List<string>();

            FilterConstruct filter = new FilterConstruct()
            {
                Source = inputPath,
                MatchCase = false,
                ExcludeMask = binder.ExcludeMask,
                RegularExpression = binder.ExcludeRegularExpression,
                IsOlder = binder.HasIfOlderThan
            };

            if (filter.IsOlder)
            {
                // The date expression is converted only when its flag is set; a value that cannot
                // be converted throws out to ExecuteStep.
                filter.OlderDateTime = Convert.ToDateTime(binder.IfOlderThan.DateTimeExpression);
            }

            filter.IsNewer = binder.HasIfNewerThan;
            if (filter.IsNewer)
            {
                filter.NewerDateTime = Convert.ToDateTime(binder.IfNewerThan.DateTimeExpression);
            }

            filter.SubFolder = binder.IncludeSubFolders;
            // The attribute settings are copied only when attribute filter text is present;
            // otherwise the FilterConstruct defaults apply.
            if (!string.IsNullOrEmpty(binder.AttributesBinder.AttributeFilter))
            {
                filter.Readonly = (int)binder.AttributesBinder.ReadOnly;
                filter.Archive = (int)binder.AttributesBinder.Archive;
                filter.System = (int)binder.AttributesBinder.System;
                filter.Hidden = (int)binder.AttributesBinder.Hidden;
                filter.Compressed = (int)binder.AttributesBinder.Compression;
                filter.Encrypted = (int)binder.AttributesBinder.Encryption;
            }

            //Get the file list
            var filterEngine = new BelveNex.Utilities.v10.Filter.FileFilter() { StopExecution = false };
           fileList = filterEngine.GetFileList(filter);

            return fileList;
        }

        /// <summary>
        /// Checks the options of the specified file.
        /// </summary>
        /// <param name="binder">The binder to access the file options.</param>
        /// <param name="fileConstruct">The file construct.</param>
        private void CheckFileOptions(MoveBinder binder, FileConstruct fileConstruct)
        {
            // Existence is read once, so every check below uses the state from before any
            // attribute change made here.
            bool IsFileExist = File.Exists(fileConstruct.Destination);
            // Without OverwriteIfExist, an existing target is the only reason to refuse, and the
            // other overwrite settings are not consulted.
            if (!binder.OverwriteIfExist)
            {
                if (IsFileExist)
                {
                    fileConstruct.Result = FileError.FileIfExist;
                    fileConstruct.Error = string.Format(R.ErrorFileAlreadyExist_f, fileConstruct.Destination);
                    this.Muffle(() =>
                    {
                        throw new ActivityException(FileError.FileIfExist, fileConstruct.Error);
                    });
                }
            }
            else
            {
                // OverwriteIfAtDestination limits overwriting to files that already exist at the
                // target, so a new file is refused with FileNotExistAtDestination.
                if (binder.OverwriteIfAtDestination)
                {
                    if (!IsFileExist)
                    {
                        fileConstruct.Result = FileError.FileNotExistAtDestination;
                        fileConstruct.Error = string.Format(R.ErrorFileNotExistAtDestination_f, fileConstruct.Destination);
                        this.Muffle(() =>
                        {
                            throw new ActivityException(FileError.FileNotExistAtDestination, fileConstruct.Error);
                        });
                    }
                }

                // These checks do not return early. When several fail and Muffle lets each one
                // pass, the construct ends with the last failure's code and message.
                if (IsFileExist)
                {
                    if (binder.OverwriteNewer)
                    {
                        var inFileInfo = new System.IO.FileInfo(fileConstruct.Destination);
                        var outFileInfo = new System.IO.FileInfo(fileConstruct.Source);
                        // inFileInfo holds the target and outFileInfo the source. Compare gives
                        // zero or less when the source is not strictly newer; for example, a
                        // source written at 09:00 against a target at 10:00 gives a negative value
                        // and is refused, and equal times are refused too.
                        var compareDateTime = System.DateTime.Compare(outFileInfo.LastWriteTime, inFileInfo.LastWriteTime);
                        if (compareDateTime <= 0)
                        {
                            fileConstruct.Result = FileError.FileIsNewerAtSource;
                            fileConstruct.Error = string.Format(R.ErrorFileIsNewerThanSource_f, fileConstruct.Destination);
                            this.Muffle(() =>
                            {
                                throw new ActivityException(FileError.FileIsNewerAtSource, fileConstruct.Error);
                            });
                        }
                    }

                    // With OverwriteReadOnly, ToggleFileAttribute is called with ReadOnly on the
                    // target before any copy. Without it, a read-only target is refused with
                    // FileReadOnly.
                    if (binder.OverwriteReadOnly)
                    {
                        //Remove Read-Only file attribute
                        this.ToggleFileAttribute(fileConstruct.Destination, FileAttributes.ReadOnly);

                    }
                    else
                    {
                        if ((File.GetAttributes(fileConstruct.Destination) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            fileConstruct.Result = FileError.FileReadOnly;
                            fileConstruct.Error = string.Format(R.ErrorFileIsReadOnly_f, fileConstruct.Destination);
                            this.Muffle(() =>
                            {
                                throw new ActivityException(FileError.FileReadOnly, fileConstruct.Error);
                            });
                        }
                    }

                    // Hidden follows the same pattern: the flag either permits a
                    // ToggleFileAttribute call on the target, or a hidden target is refused with
                    // FileIsHidden.
                    if (binder.OverwriteHidden)
                    {
                        //Remove Hidden file attribute
                        this.ToggleFileAttribute(fileConstruct.Destination, FileAttributes.Hidden);
                    }
                    else
                    {
                        if ((File.GetAttributes(fileConstruct.Destination) & FileAttributes.Hidden) == FileAttributes.Hidden)
                        {
                            fileConstruct.Result = FileError.FileIsHidden;
                            fileConstruct.Error = string.Format(R.ErrorFileIsHidden_f, fileConstruct.Destination);
                            this.Muffle(() =>
                            {
                                throw new ActivityException(FileError.FileIsHidden, fileConstruct.Error);
                            });
                        }
                    }

                }
            }

        }

        /// <summary>
        /// Gets the folders of the specified path.
        /// </summary>
        /// <param name="inputPath">The input path to get the files.</param>
        /// <returns>The list of folders of the input path.</returns>
        private List<string> GetOnlyFoldersList(string inputPath, MoveBinder binder)
        {
            // This empty list is replaced by the engine's folder result inside the try block.
            List<string> fileList = new List<string>();

            try
            {
                FilterConstruct filter = new FilterConstruct()
                {
                    Source = inputPath,
                    MatchCase = false,
                    ExcludeMask = binder.ExcludeMask,
                    RegularExpression = binder.ExcludeRegularExpression,
                    IsOlder = binder.HasIfOlderThan
                };

                if (filter.IsOlder)
                {
                    filter.OlderDateTime = Convert.ToDateTime(binder.IfOlderThan.DateTimeExpression);
                }

                filter.IsNewer = binder.HasIfNewerThan;
                if (filter.IsNewer)
                {
                    filter.NewerDateTime = Convert.ToDateTime(binder.IfNewerThan.DateTimeExpression);
                }

                // SubFolder is fixed to false here, unlike the file listing, which follows
                // IncludeSubFolders.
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

                //Get the file list
                var filterEngine = new BelveNex.Utilities.v10.Filter.FileFilter() { StopExecution = false };
                // The try block only rethrows, so listing errors reach ExecuteStep unchanged.
                fileList = filterEngine.GetOnlyFoldersList(filter);
            }
            catch
            {
                throw;
            }

            return fileList;
        }

        /// <summary>
        /// Copies the full directory into another location.
        /// </summary>
        /// <param name="source">The directory source to be copied over.</param>
        /// <param name="target">The destination of copied files.</param>
        /// <returns>True when every file and subfolder was copied.</returns>
        private bool CopyAll(DirectoryInfo source, DirectoryInfo target, MoveBinder binder, string datasetName, DataSet resultDataset)
        {
            // Paths that are equal apart from letter case return false at once, before anything is
            // created, so the caller keeps the source.
            if (source.FullName.ToLower() == target.FullName.ToLower())
            {
                //Both folders are the same.. Cannot Copy.
                return false;
            }
            // copiedAll starts true and is combined by AND with each file's and each subfolder's
            // outcome. One refused or failed item anywhere in the tree makes the whole call return
            // false, while the remaining items are still copied.
            bool copiedAll = true;

            // Check if the target directory exists, if not, create it.
            if (Directory.Exists(target.FullName) == false)
            {
                // The target is created when it is missing, so the recursion can also build new
                // subtrees.
                Directory.CreateDirectory(target.FullName);
            }

            // Copy each file into it's new directory.
            foreach (FileInfo file in source.GetFiles())
            {
                // Abort is checked before every file at every depth. The subfolder loop reaches
                // that check only through the recursive call.
                if (this.IsTaskAborting)
                    throw new AmAbortException();

                var outputFilePath = Path.Combine(target.FullName, file.Name);
                this.Log(R.ActivityRunningFileCopy, file.FullName, outputFilePath);

                FileConstruct fileConstruct = new FileConstruct();
                // FileCopy serves as the success code here. CheckFileOptions works with it too,
                // because it only replaces Result and never reads it.
                fileConstruct.Result = FileError.FileCopy;
                fileConstruct.IsDirectory = false;
                fileConstruct.Source = file.FullName;
                fileConstruct.Destination = outputFilePath;

                CheckFileOptions(binder, fileConstruct);
                if (fileConstruct.Result == FileError.FileCopy)
                {
                    try
                    {
                        // CopyTo with overwrite replaces an existing target. The source file
                        // stays, because the caller removes the whole source tree only when the
                        // call returns true.
                        file.CopyTo(outputFilePath, true);
                    }
                    catch (System.UnauthorizedAccessException x)
                    {
                        fileConstruct.Result = FileError.FilePermissionFailed;
                        fileConstruct.Error = x.Message;
                        this.Muffle(() =>
                        {
                            throw new ActivityException(FileError.FilePermissionFailed, x.Message);
                        });
                    }
                    catch
                    {
                        // Other exceptions leave CopyAll and the folder loop and end the run
                        // through the outer handler.
                        throw;
                    }
                }
                // Example: three files where the second is read-only at the target and
                // OverwriteReadOnly is off give true, false, true, so copiedAll ends false.
                copiedAll &= fileConstruct.Result == FileError.FileCopy;

                if (!string.IsNullOrEmpty(datasetName))
                {
                    resultDataset.Rows.Add(resultDataset.CreateRow(fileConstruct.Source, fileConstruct.Destination, 
                        fileConstruct.Result, fileConstruct.Error, fileConstruct.IsDirectory));
                }
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                FileConstruct fileConstruct = new FileConstruct();
                fileConstruct.Result = FileError.FileCopy;
                fileConstruct.IsDirectory = true;
                fileConstruct.Source = diSourceSubDir.FullName;
                // The subfolder's target sits directly under the current target and uses the same
                // name.
                fileConstruct.Destination = Path.Combine(target.FullName, diSourceSubDir.Name);

                // Subfolders go through the same merge rule; when a subfolder is refused, its
                // contents are not copied, and the caller keeps the source.
                CheckFolderOptions(binder.MergeIfFolderExist, fileConstruct);

                // The subfolder's row is added before the recursion, so it comes ahead of the rows
                // for its own content.
                if (!string.IsNullOrEmpty(datasetName))
                {
                    resultDataset.Rows.Add(resultDataset.CreateRow(fileConstruct.Source, fileConstruct.Destination, fileConstruct.Result, 
                            fileConstruct.Error, fileConstruct.IsDirectory));
                }

                // A refused subfolder is neither created nor entered, and it forces the result to
                // false.
                if (fileConstruct.Result == FileError.FileCopy)
                {
                    // CreateSubdirectory returns the existing folder when it is already there, so
                    // merging into an existing subfolder works.
                    DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                    copiedAll &= CopyAll(diSourceSubDir, nextTargetSubDir, binder, datasetName, resultDataset);
                }
                else
                    copiedAll = false;
            }
            // True only if every file and subfolder at this level and below kept its FileCopy
            // code.
            return copiedAll;
        }
    }
}
