/*
 * Sets the creation, last-access and last-write times of the files or folders picked out by a path
 * and filter. ExecuteStep reads every option from the TouchBinder, checks that the folder part of
 * the path exists, and asks GetFileList or GetOnlyFoldersList for the matching items. It then
 * visits each item in turn: it handles the read-only attribute, writes each time whose expression
 * is set, and checks for an abort request. Timestamps are built as text and read back with
 * DateTime.Parse, so formatting and parsing both follow the current culture. Failures other than
 * aborts and BelveNexException are wrapped into one file-system ActivityException.
 */
using System;
using System.Collections.Generic;

using BelveNex.Resources.Plugins.File;
using BelveNex.Plugins.File;
using BelveNex.Plugins.File.Activities.File;
using BelveNex.Plugins.File.Binders.File;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.Runtime;
using BelveNex.Utilities.v10.Filter;
using System.Security.AccessControl;
using System.IO;


namespace BelveNex.Plugins.File.Runtime.Activities.File
{
    /// <summary>
    /// The ActivityRuntime attribute binds this class to TouchActivity, and ExecuteStep runs the
    /// step using the settings held in a TouchBinder.
    /// </summary>
    [ActivityRuntime(Executes = typeof(TouchActivity))]
    public class TouchRuntime : ActivityRuntime
    {
        #region Folder Read Only Attribute

        /// <summary>
        /// Tests only the ReadOnly bit of the folder's attributes with a mask, so other bits such
        /// as Hidden or System do not change the result.
        /// </summary>
        private bool IsFolderReadOnly(string folder)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(folder);
            // The AND keeps only the ReadOnly bit, and the comparison is true only when that bit
            // is set.
            return (dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
        }

        /// <summary>
        /// Determines whether or not the current user can read the access control list of the passed folderPath.
        /// </summary>
        /// <param name="folderPath">Folder to check.</param>
        /// <returns>A value indicating whether or not the access control list could be read.</returns>
        private bool HasWriteAccessToFolder(string folderPath)
        {
            // Returns false only when reading the access control list throws
            // UnauthorizedAccessException; where the platform keeps no access control lists,
            // none denies the write. Any other exception propagates to the caller.
            try
            {
                //Detect Access:
                DirectorySecurity rul = Directory.GetAccessControl(folderPath);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (PlatformNotSupportedException)
            {
                return true;
            }
        }

        #endregion



        /// <summary>
        /// The whole step runs in this method: options are read first, then the item list is built,
        /// and then each item is touched in list order.
        /// </summary>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            // The binder is expected to be a TouchBinder. If it is not, the as cast yields null
            // and the next line throws outside the try block, so that error is not wrapped.
            TouchBinder runtimeBinder = (args.Binder as TouchBinder);

            //Log what we are doing
            FileModeOperation mode = runtimeBinder.FileMode;
            string inputPath = string.Empty;

            inputPath = runtimeBinder.RSource;

            // Determine whether we are doing Files or Folders.
            if (mode == FileModeOperation.File)
                Log(R.ActivityRunningTouchFile, inputPath);
            else
                Log(R.ActivityRunningTouchFolder, inputPath);

            // Get Read Only Option
            ReadOnlyOptions readOnlyOption = runtimeBinder.ReadOnlyOption;

            //Get Touch Type
            TouchFileTypes touchType = runtimeBinder.TouchType;

            bool hasExCreationTime = runtimeBinder.RHasTouchDateTime;

            // An empty string means the binder does not set this time, and each branch below skips
            // the matching Set call for it.
            string creationtDateTime = string.Empty;
            string lastaccesstDateTime = string.Empty;
            string lastwritetDateTime = string.Empty;
            if (runtimeBinder.HasCreationTime)
                creationtDateTime = runtimeBinder.CreationTime.DateTimeExpression;

            if (runtimeBinder.HasLastAccessedTime)
                lastaccesstDateTime = runtimeBinder.LastAccessedTime.DateTimeExpression;

            if (runtimeBinder.HasLastWriteTime)
                lastwritetDateTime = runtimeBinder.LastWriteTime.DateTimeExpression;


            // Exact and Relative combine the configured value with the item's own time as traced
            // in the loops below. Any other touch type writes the parsed expression unchanged.
            bool exTouch = touchType == TouchFileTypes.Exact;
            bool relTouch = touchType == TouchFileTypes.Relative;

            // Progress is reported once here, before any item is touched. The method does not set
            // it again.
            Progress = 30;

            try
            {
                #region File

                // The file and folder branches run the same path check. They differ in how they
                // list items, handle read-only items and set times.
                if (mode == FileModeOperation.File)
                {
                    // Only fileParts[0], the part before any '|', is used for the folder check.
                    // The full inputPath, filter part included, is still passed to GetFileList.
                    string[] fileParts = inputPath.Split('|'); //Size of array 1 means no extra filter configuration add, 2 means filter files inside a folder

                    //Getting the extracted folder path
                    string extractedFolderPath = Path.GetDirectoryName(fileParts[0]);

                    //Checking if the extracted folder path isn't empty
                    if (!String.IsNullOrEmpty(extractedFolderPath))
                    {
                        //If the directory doesn't exist
                        if (!Directory.Exists(extractedFolderPath))
                        {
                            // A missing parent folder stops the step before any file is touched.
                            throw new ActivityException(FileError.ErrorFolderNotExist, R.ErrorFolderNotExist_f, extractedFolderPath);
                        }
                    }
                    else//If there is no folder part
                    {
                        //Combining the path and the current directory when no full path is given
                        inputPath = Path.Combine(Environment.CurrentDirectory, inputPath);
                    }

                    //Getting the file list
                    List<string> Files = GetFileList(inputPath, runtimeBinder);
                    // An empty match list is reported as an error rather than treated as a step
                    // that did nothing.
                    if (Files.Count == 0)
                    {
                        throw new ActivityException(FileError.ErrorTouchNoFiles, R.ErrorTouchNoFiles);
                    }
                    // Each file is handled on its own. An exception on one file ends the loop, so
                    // the files after it are left untouched.
                    foreach (string file in Files)
                    {
                        Log(R.ActivityRunningTouch, file);
                        FileInfo fi = new FileInfo(file);
                        bool readonlyAttrWasRemoved = false;

                        // Treat clears the ReadOnly attribute so the times can be written. The
                        // finally block below puts it back.
                        if (readOnlyOption == ReadOnlyOptions.Treat)
                        {
                            if (fi.IsReadOnly) //Removing readonly attr
                            {
                                // The flag is set before the attribute is cleared, so the finally
                                // block knows to restore it.
                                readonlyAttrWasRemoved = true;
                                fi.IsReadOnly = false;
                            }
                        }

                        //if it is still readonly, throw an exception
                        if (fi.IsReadOnly && readOnlyOption == ReadOnlyOptions.Skip)
                            throw new ActivityException(FileError.ErrorFileIsReadOnly, R.ErrorFileIsReadOnly_f, file);
                        else if (fi.IsReadOnly && readOnlyOption == ReadOnlyOptions.Ignore)
                            Log(R.ActivityRunningTouchFileReadOnly, file);
                        else
                        {
                            // The finally block restores a removed ReadOnly attribute even if a
                            // parse or Set call throws.
                            try
                            {
                                //Apply changes:
                                if (!string.IsNullOrWhiteSpace(creationtDateTime))
                                {
                                    if (exTouch)
                                    {
                                        // Exact keeps the date from the expression and the file's
                                        // current time. With expression date D at time T and file
                                        // time t, the value written is D at t. ToLongTimeString
                                        // drops fractions of a second.
                                        creationtDateTime = string.Format("{0} {1}", DateTime.Parse(creationtDateTime).ToShortDateString(), fi.CreationTime.ToLongTimeString());
                                    }
                                    if (relTouch)
                                    {
                                        // Relative is the opposite case: it keeps the file's
                                        // current date and takes the time T from the expression,
                                        // so the result is the file's date at T.
                                        creationtDateTime = string.Format("{0} {1}", fi.CreationTime.ToShortDateString(), DateTime.Parse(creationtDateTime).ToLongTimeString());
                                    }

                                    // The combined string is parsed again here. A string that does
                                    // not parse throws FormatException, which the outer catch
                                    // wraps as ErrorFileSystemFailed.
                                    System.IO.File.SetCreationTime(file, DateTime.Parse(creationtDateTime));
                                }
                                if (!string.IsNullOrWhiteSpace(lastaccesstDateTime))
                                {
                                    if (exTouch)
                                    {
                                        lastaccesstDateTime = string.Format("{0} {1}", DateTime.Parse(lastaccesstDateTime).ToShortDateString(), fi.LastAccessTime.ToLongTimeString());
                                    }
                                    if (relTouch)
                                    {
                                        lastaccesstDateTime = string.Format("{0} {1}", fi.LastAccessTime.ToShortDateString(), DateTime.Parse(lastaccesstDateTime).ToLongTimeString());
                                    }
                                    System.IO.File.SetLastAccessTime(file, DateTime.Parse(lastaccesstDateTime));
                                }
                                if (!string.IsNullOrWhiteSpace(lastwritetDateTime))
                                {
                                    if (exTouch)
                                    {
                                        lastwritetDateTime = string.Format("{0} {1}", DateTime.Parse(lastwritetDateTime).ToShortDateString(), fi.LastWriteTime.ToLongTimeString());
                                    }
                                    if (relTouch)
                                    {
                                        lastwritetDateTime = string.Format("{0} {1}", fi.LastWriteTime.ToShortDateString(), DateTime.Parse(lastwritetDateTime).ToLongTimeString());
                                    }
                                    System.IO.File.SetLastWriteTime(file, DateTime.Parse(lastwritetDateTime));
                                }
                            }
                            finally
                            {
                                //Reset attr
                                if (readonlyAttrWasRemoved)
                                {
                                    // Restores the attribute after the three timestamps, also when
                                    // one of them could not be written.
                                    fi.IsReadOnly = true;
                                }
                            }

                        }
                        // The abort request is checked only after an item is finished, so a file
                        // is never left with only some of its times changed because of an abort.
                        if (this.IsTaskAborting)
                            throw new AmAbortException();
                    }

                }

                #endregion

                #region Folder

                else //process folders
                {
                    // This is the same split and existence check as in the file branch, applied
                    // before the folder list is built.
                    string[] fileParts = inputPath.Split('|'); //Size of array 1 means no extra filter configuration add, 2 means filter files inside a folder

                    //Getting the extracted folder path
                    string extractedFolderPath = Path.GetDirectoryName(fileParts[0]);

                    //Checking if the extracted folder path isn't empty
                    if (!String.IsNullOrEmpty(extractedFolderPath))
                    {
                        //If the directory doesn't exist
                        if (!Directory.Exists(extractedFolderPath))
                        {
                            throw new ActivityException(FileError.ErrorFolderNotExist, R.ErrorFolderNotExist_f, extractedFolderPath);
                        }
                    }
                    else//If there is no folder part
                    {
                        //Combining the path and the current directory when no full path is given
                        inputPath = Path.Combine(Environment.CurrentDirectory, inputPath);
                    }

                    // Folders are listed with the same filter settings as files, but only folder
                    // entries are returned.
                    List<string> Folders = GetOnlyFoldersList(inputPath, runtimeBinder);
                    if (Folders.Count == 0)
                    {
                        throw new ActivityException(FileError.ErrorTouchNoFolders, R.ErrorTouchNoFolders);
                    }
                    foreach (string folder in Folders)
                    {
                        Log(R.ActivityRunningTouch, folder);
                        DirectoryInfo di = new DirectoryInfo(folder);
                        bool readonlyAttrWasRemoved = false;

                        if (readOnlyOption == ReadOnlyOptions.Treat)
                        {
                            // Under Treat the ReadOnly bit is cleared when the folder is read-only
                            // or when its access control list cannot be read. Clearing it when the
                            // bit is already off changes nothing.
                            if (this.IsFolderReadOnly(folder) || !this.HasWriteAccessToFolder(folder))
                            {
                                // Only a ReadOnly bit that was there is put back afterwards.
                                readonlyAttrWasRemoved = this.IsFolderReadOnly(folder);
                                // Masking with the complement turns off only ReadOnly and keeps
                                // every other attribute bit.
                                di.Attributes = di.Attributes & ~FileAttributes.ReadOnly;
                            }
                        }

                        //if it is still readonly, throw an exception
                        if (this.IsFolderReadOnly(folder) && readOnlyOption == ReadOnlyOptions.Skip)
                            throw new ActivityException(FileError.ErrorFolderIsReadOnly, R.ErrorFolderIsReadOnly_f, folder);
                        else if (this.IsFolderReadOnly(folder) && readOnlyOption == ReadOnlyOptions.Ignore)
                            Log(R.ActivityRunningTouchFolderReadOnly, folder);
                        else
                        {
                            //Apply changes:
                            if (creationtDateTime != string.Empty)
                            {
                                if (exTouch)
                                {
                                    // Same Exact rule as for files: the expression's date is
                                    // joined with the folder's current creation time.
                                    creationtDateTime = string.Format("{0} {1}", DateTime.Parse(creationtDateTime).ToShortDateString(), di.CreationTime.ToLongTimeString());
                                }
                                if (relTouch)
                                {
                                    creationtDateTime = string.Format("{0} {1}", di.CreationTime.ToShortDateString(), DateTime.Parse(creationtDateTime).ToLongTimeString());
                                }
                                Directory.SetCreationTime(folder, DateTime.Parse(creationtDateTime));
                            }
                            if (lastaccesstDateTime != string.Empty)
                            {
                                if (exTouch)
                                {
                                    lastaccesstDateTime = string.Format("{0} {1}", DateTime.Parse(lastaccesstDateTime).ToShortDateString(), di.LastAccessTime.ToLongTimeString());
                                }
                                if (relTouch)
                                {
                                    lastaccesstDateTime = string.Format("{0} {1}", di.LastAccessTime.ToShortDateString(), DateTime.Parse(lastaccesstDateTime).ToLongTimeString());
                                }
                                Directory.SetLastAccessTime(folder, DateTime.Parse(lastaccesstDateTime));

                            }
                            if (lastwritetDateTime != string.Empty)
                            {
                                if (exTouch)
                                {
                                    lastwritetDateTime = string.Format("{0} {1}", DateTime.Parse(lastwritetDateTime).ToShortDateString(), di.LastWriteTime.ToLongTimeString());
                                }
                                if (relTouch)
                                {
                                    lastwritetDateTime = string.Format("{0} {1}", di.LastWriteTime.ToShortDateString(), DateTime.Parse(lastwritetDateTime).ToLongTimeString());
                                }
                                Directory.SetLastWriteTime(folder, DateTime.Parse(lastwritetDateTime));
                            }
                            //Reset attr
                            if (readonlyAttrWasRemoved)
                            {
                                // OR puts back only the ReadOnly bit. This runs only when the bit
                                // was set before Treat cleared it.
                                di.Attributes = di.Attributes | FileAttributes.ReadOnly;
                            }
                        }
                        // Folders are checked for an abort after each item in the same way as
                        // files.
                        if (this.IsTaskAborting)
                            throw new AmAbortException();
                    }
                }

                #endregion

            }
            catch (AmAbortException)
            {
                // Abort exceptions pass through unchanged, so the runtime sees a cancellation
                // rather than a failure.
                throw;
            }
            catch (BelveNexException)
            {
                // BelveNexException instances are rethrown as they are and keep their own error
                // codes.
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception, such as an IOException, a refused Set call or a
                // FormatException from parsing, becomes ErrorFileSystemFailed carrying the
                // original message.
                throw new ActivityException(FileError.ErrorFileSystemFailed, R.ErrorFileSystemFailed_f, ex.Message);
            }
        }


        #region File List

        /// <summary>
        /// Turns the binder's filter settings into a FilterConstruct and lets FileFilter expand
        /// inputPath into a list of file paths.
        /// </summary>
        private List<string> GetFileList(string inputPath, TouchBinder binder)
        {
            List<string> resultList = new List<string>();
            FilterConstruct flc = new FilterConstruct();
            flc.Source = inputPath;
            // Name matching ignores case for both the exclude mask and the regular expression.
            flc.MatchCase = false;
            flc.ExcludeMask = binder.ExcludeMask;
            flc.RegularExpression = binder.ExcludeRegularExpression;

            flc.IsOlder = binder.HasIfOlderThan;
            if (flc.IsOlder)
            {
                // Convert.ToDateTime reads the expression with the current culture. Text that
                // cannot be parsed throws here, inside the caller's try block.
                flc.OlderDateTime = Convert.ToDateTime(binder.IfOlderThan.DateTimeExpression);
            }
            flc.IsNewer = binder.HasIfNewerThan;
            if (flc.IsNewer)
            {
                flc.NewerDateTime = Convert.ToDateTime(binder.IfNewerThan.DateTimeExpression);
            }


            // IncludeSubFolders decides whether the search goes below the first folder.
            flc.SubFolder = binder.IncludeSubFolders;

            //Advanced file attributes
            if (!String.IsNullOrEmpty(binder.AttributesBinder.AttributeFilter))
            {
                flc.Readonly = (int)binder.AttributesBinder.ReadOnly;
                flc.Archive = (int)binder.AttributesBinder.Archive;
                flc.System = (int)binder.AttributesBinder.System;
                flc.Hidden = (int)binder.AttributesBinder.Hidden;
                flc.Compressed = (int)binder.AttributesBinder.Compression;
                flc.Encrypted = (int)binder.AttributesBinder.Encryption;
            }

            FileFilter _filter = new FileFilter();
            // StopExecution is set to false before the search, so the filter is not told to stop.
            _filter.StopExecution = false;
            resultList = _filter.GetFileList(flc);
            return resultList;
        }

        /// <summary>
        /// Builds the same FilterConstruct as GetFileList but returns folder paths from
        /// FileFilter.GetOnlyFoldersList. Any exception goes back to ExecuteStep unchanged.
        /// </summary>
        private List<string> GetOnlyFoldersList(string inputPath, TouchBinder binder)
        {
            List<string> resultList = new List<string>();
            try
            {
                FilterConstruct flc = new FilterConstruct();
                flc.Source = inputPath;
                flc.MatchCase = false;
                flc.ExcludeMask = binder.ExcludeMask;
                flc.RegularExpression = binder.ExcludeRegularExpression;

                flc.IsOlder = binder.HasIfOlderThan;
                if (flc.IsOlder)
                {
                    flc.OlderDateTime = Convert.ToDateTime(binder.IfOlderThan.DateTimeExpression);
                }
                flc.IsNewer = binder.HasIfNewerThan;
                if (flc.IsNewer)
                {
                    flc.NewerDateTime = Convert.ToDateTime(binder.IfNewerThan.DateTimeExpression);
                }

                flc.SubFolder = binder.IncludeSubFolders;

                //Advanced file attributes
                if (!String.IsNullOrEmpty(binder.AttributesBinder.AttributeFilter))
                {
                    flc.Readonly = (int)binder.AttributesBinder.ReadOnly;
                    flc.Archive = (int)binder.AttributesBinder.Archive;
                    flc.System = (int)binder.AttributesBinder.System;
                    flc.Hidden = (int)binder.AttributesBinder.Hidden;
                    flc.Compressed = (int)binder.AttributesBinder.Compression;
                    flc.Encrypted = (int)binder.AttributesBinder.Encryption;
                }

                FileFilter _filter = new FileFilter();
                _filter.StopExecution = false;
                // The folder list replaces the empty list made at the start. If the filter throws,
                // nothing is returned and the exception reaches the caller.
                resultList = _filter.GetOnlyFoldersList(flc);

            }
            catch { throw; }
            return resultList;
        }


        #endregion

    }

}
