/*
 * Deletes the files or folders that the delete binder selects, either removing them permanently or
 * sending them to the recycle bin, and can publish one result row per item as a named dataset.
 * ExecuteStep reads the binder settings, resolves the source path, and gets the matching items
 * from the filter engine through GetFileList or GetOnlyFoldersList. It then handles each item in
 * turn, checking for an abort and advancing Progress. A permission failure is recorded on the
 * item's row and passed to Muffle, and an empty selection is reported through Muffle after the
 * dataset is created. Other failures end the run, and they are wrapped as a file-system error
 * unless they are abort or BelveNex exceptions.
 */
namespace BelveNex.Plugins.File.Runtime.Activities.File
{
    using BelveNex.Plugins.File.Actions;
    using BelveNex.Plugins.File.Binders.File;
    using BelveNex.Plugins.File.Constructs;
    using BelveNex.Plugins.File.Runtime.Core;
    using BelveNex.Plugins.Runtime;
    using BelveNex.Plugins.Types;
    using BelveNex.Resources.Plugins.File;
    using BelveNex.Utilities.v10.Filter;
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// A runtime class of the delete activity.
    /// </summary>
    [ActivityRuntimeAttribute(Executes = typeof(BelveNex.Plugins.File.Activities.File.DeleteActivity))]
    public class DeleteRuntime : FileRuntime
    {
        /// <summary>
        ///  Executes the delete runtime activity.
        /// </summary>
        /// <param name="args">Specifies the argument used for the runtime execution.</param>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            // The binder carries every setting of the run. The `as` cast yields null for a binder
            // of any other type, and these reads happen before the try block, so a failure here is
            // not wrapped as a file-system error.
            DeleteBinder deleteBinder = args.Binder as DeleteBinder;

            FileModeOperation fileMode = deleteBinder.FileMode;
            string inputPath = deleteBinder.RSource;
            string datasetName = deleteBinder.ResultDataset;
            // Recycle chooses FileSendToReCycle.Send over a permanent delete, in both file mode
            // and folder mode.
            bool isToRecycle = deleteBinder.Recycle;

            // Progress starts at 30 and gains one per item while it is below 85, is set to 85
            // after the loop and to 90 at the end. With 10 items it climbs to 40 and then jumps to
            // 85; with 100 items it reaches 85 at the 55th item and stays there.
            this.Progress = 30;

            DataSet resultDataset;
            // The table exists only when a dataset name is given. Every later row add and the
            // final publish test the same name, so a null table is never touched.
            if (!string.IsNullOrEmpty(datasetName))
                resultDataset = new DataSet("Source", "Result", "Message");
            else
                resultDataset = null;

            // Both counts come from the listing, not from successful deletes, and are used only by
            // the empty-selection check after the loop.
            int fileCount = 0; int folderCount = 0;
            try
            {
                if (fileMode == FileModeOperation.File)
                {
                    // GetInputSourcePath turns the raw source into the path the file filter
                    // searches; folder mode uses GetInputSourceFolderPath instead.
                    inputPath = GetInputSourcePath(inputPath);

                    List<string> filePathList = GetFileList(inputPath, deleteBinder);

                    fileCount = filePathList.Count;
                    foreach (var filePath in filePathList)
                    {
                        // Abort is checked before each item. Items already handled stay deleted,
                        // no dataset is published, and AmAbortException passes through the outer
                        // handler unchanged.
                        if (this.IsTaskAborting)
                            throw new AmAbortException();

                        if (this.Progress < 85)
                        {
                            this.Progress += 1;
                        }

                        FileConstruct fileConstruct = new FileConstruct();
                        // FileDelete serves as the success code. It stays unless the permission
                        // handler replaces it, and Error stays unset on success.
                        fileConstruct.Result = FileError.FileDelete;
                        fileConstruct.Source = filePath;

                        this.Log(R.ActivityRunningDeleteFile, fileConstruct.Source);
                        try
                        {
                            // Clearing the attributes to Normal first lets File.Delete remove
                            // read-only files, which it otherwise refuses with
                            // UnauthorizedAccessException. The recycle path sends the file with
                            // its attributes as they are.
                            if (!isToRecycle)
                            {
                                // Remove Attributes of a file
                                File.SetAttributes(fileConstruct.Source, System.IO.FileAttributes.Normal);
                                File.Delete(fileConstruct.Source);
                            }
                            else
                                FileSendToReCycle.Send(fileConstruct.Source);
                        }
                        catch (System.UnauthorizedAccessException e)
                        {
                            // The row shows the permission failure also when it is suppressed.
                            fileConstruct.Result = FileError.FilePermissionFailed;
                            fileConstruct.Error = e.Message;
                            // If Muffle lets this ActivityException out, the run stops here and
                            // this item gets no row. Otherwise the loop goes on with the next
                            // file.
                            this.Muffle(() =>
                            {
                                throw new ActivityException(FileError.FilePermissionFailed, e.Message); 
                            });
                        }
                        catch
                        {
                            // Any other exception leaves the loop and reaches the outer handler.
                            throw;
                        }

                        if (!string.IsNullOrEmpty(datasetName))
                        {
                            // Columns are Source, Result and Message. Error fills Message and is
                            // unset for an item that was deleted.
                            resultDataset.Rows.Add(resultDataset.CreateRow(fileConstruct.Source, 
                                fileConstruct.Result, fileConstruct.Error));
                        }
                    }
                }
                else //Folder
                {
                    // Folder mode resolves the source with the folder variant, then lists folders
                    // rather than files.
                    inputPath = GetInputSourceFolderPath(inputPath);

                    // Each listed folder is passed as a whole to FileRuntime.DeleteDirectory or to
                    // the recycle bin.
                    List<string> folderPathList = GetOnlyFoldersList(inputPath, deleteBinder);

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
                        // DirectoryDelete serves as the folder success code. A permission failure
                        // replaces it with the same FilePermissionFailed code that files use.
                        fileConstruct.Result = FileError.DirectoryDelete;
                        fileConstruct.Source = folderPath;

                        this.Log(R.ActivityRunningDeleteFolder, fileConstruct.Source);
                        try
                        {
                          if(!isToRecycle)
                            FileRuntime.DeleteDirectory(fileConstruct.Source);
                          else
                             FileSendToReCycle.Send(fileConstruct.Source);
                        }
                        catch (System.UnauthorizedAccessException e)
                        {
                            fileConstruct.Result = FileError.FilePermissionFailed;
                            fileConstruct.Error = e.Message;
                            this.Muffle(() =>
                            {
                                throw new ActivityException(FileError.FilePermissionFailed, e.Message);
                            });
                        }
                        catch
                        {
                            throw;
                        }

                        if (!string.IsNullOrEmpty(datasetName))
                        {
                            resultDataset.Rows.Add(resultDataset.CreateRow(fileConstruct.Source,
                                fileConstruct.Result, fileConstruct.Error));
                        }
                    }
                }

                // The dataset is published before the empty-selection check, so a run that matched
                // nothing still creates the named dataset, with no rows.
                this.Progress = 85;
                if (!string.IsNullOrEmpty(datasetName))
                {
                    this.CreateDataset(datasetName, resultDataset);
                }

                if (fileMode == FileModeOperation.File)
                {
                    // An empty selection is not fatal in itself. It is passed to Muffle as
                    // FileListAvailable with the no-files message.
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
                // Everything else, such as an IOException from a locked file or a FormatException
                // from a date filter, becomes one ActivityException that carries the original
                // message.
                throw new ActivityException(FileError.FileSystemGetFailed, R.ErrorFileSystemFailed_f, x.Message);
            }
        }

        /// <summary>
        /// Gets the files of the specified path.
        /// </summary>
        /// <param name="inputPath">The input path to get the files.</param>
        /// <returns>The list of files of the input path.</returns>
        private List<string> GetFileList(string inputPath, DeleteBinder binder)
        {
            // This empty list is replaced by the filter engine's result.
            List<string> fileList = new List<string>();

            // Matching is case-insensitive. The exclude mask and the exclude regular expression
            // are passed on as they stand.
            FilterConstruct filter = new FilterConstruct()
            {
                Source = inputPath,
                MatchCase = false,
                ExcludeMask = binder.ExcludeMask,
                RegularExpression = binder.ExcludeRegularExpression,
                IsOlder = binder.HasIfOlderThan, 
            };

            if (filter.IsOlder)
            {
                // The date is converted only when its flag is set. A value that Convert.ToDateTime
                // cannot convert throws, and ExecuteStep turns that into a FileSystemGetFailed
                // error.
                filter.OlderDateTime = Convert.ToDateTime(binder.IfOlderThan.DateTimeExpression);
            }

            filter.IsNewer = binder.HasIfNewerThan;
            if (filter.IsNewer)
            {
                filter.NewerDateTime = Convert.ToDateTime(binder.IfNewerThan.DateTimeExpression);
            }

            filter.SubFolder = binder.IncludeSubFolders;
            // The six attribute settings are copied only when attribute filter text is set;
            // otherwise they keep the FilterConstruct defaults.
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
        /// Gets the folders of the specified path.
        /// </summary>
        /// <param name="inputPath">The input path to get the files.</param>
        /// <returns>The list of folders of the input path.</returns>
        private List<string> GetOnlyFoldersList(string inputPath, DeleteBinder binder)
        {
            // The filter is built the same way as in GetFileList, including IncludeSubFolders, but
            // the engine returns folders. The try block rethrows unchanged, so errors reach
            // ExecuteStep as they are.
            List<string> fileList = new List<string>();

            try
            {
                FilterConstruct filter = new FilterConstruct()
                {
                    Source = inputPath,
                    MatchCase = false,
                    ExcludeMask = binder.ExcludeMask,
                    RegularExpression = binder.ExcludeRegularExpression,
                    IsOlder = binder.HasIfOlderThan,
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

                filter.SubFolder = binder.IncludeSubFolders;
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
                fileList = filterEngine.GetOnlyFoldersList(filter);
            }
            catch
            {
                throw;
            }

            return fileList;
        }
    }
}
