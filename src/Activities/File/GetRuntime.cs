/*
 * Answers a Get activity step with facts about either files and folders or disk volumes, writing
 * them to a variable as newline-separated text, to a dataset with one row per item, or to both.
 * ExecuteStep picks the volume path or the file path from the binder's InfoType. The file path
 * resolves the source path and asks GetFileAndFolderList to build a FilterConstruct from the
 * binder and let FileFilter enumerate matching entries. It then reads each entry's FileInfo or
 * DirectoryInfo, with DirSize adding up folder sizes on request. The volume path reads DriveInfo
 * for the drives and reports one property of a named drive, or a table of all drives with sizes in
 * kilobytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using BelveNex.Utilities.v10.Filter;
using BelveNex.Plugins.File.Activities.File;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Binders.File;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Resources.Plugins.File;

namespace BelveNex.Plugins.File.Runtime.Activities.File
{
    /// <summary>
    /// The attribute names GetActivity as the activity type whose steps this runtime executes.
    /// </summary>
    [ActivityRuntime(Executes = typeof(GetActivity))]
    public class GetRuntime: FileRuntime
    {
        /// <summary>
        /// Recursively sums the byte lengths of every file under the given directory, descending
        /// into each subdirectory through a call to itself.
        /// </summary>
        public static long DirSize(DirectoryInfo d)
        {
            // Accumulates across both loops and is returned even after a failure, so the result
            // can be a partial total.
            long size = 0;
            // Add file sizes.
            try
            {
                // Only this directory's own files are counted here; nested files are reached
                // through the recursive call below.
                FileInfo[] fis = d.GetFiles();
                foreach (FileInfo fi in fis)
                {
                    size += fi.Length;
                }
                // Add subdirectory sizes.
                DirectoryInfo[] dis = d.GetDirectories();
                foreach (DirectoryInfo di in dis)
                {
                    // Each recursive call has its own try block, so an unreadable subdirectory
                    // contributes whatever it managed to sum before failing instead of aborting
                    // the parent's total.
                    size += DirSize(di);
                }
            }
            catch
            {

            }
            // An empty directory, or one whose listing fails at once, yields 0.
            return size;
        } 

        /// <summary>
        /// Collects the entries that match the binder's filter and reports them to the result
        /// variable, the result dataset or both, throwing when nothing matches.
        /// </summary>
        private void GetFileInformation(GetBinder binder)
        {
            string path = binder.RSource;
            FilePropertyType actionActionType = binder.FileProperty;
            String resVariable = binder.ResultVariable;

            string resDataset = binder.ResultDataset;

            // The log message names the variable when one is set; otherwise it names the dataset,
            // even if a variable and a dataset are both configured.
            if (!String.IsNullOrEmpty(resVariable))
            {
                Log(R.ActivityRunningGetInfoResultVariable, path, resVariable);
            }
            else
            {
                Log(R.ActivityRunningGetInfoDataset, path, resDataset);
            }

            // Folder mode resolves the source as a folder path; file and file-and-folder modes
            // resolve it as a file path.
            if (binder.InfoType == GetInfoType.Folder)
                path = GetInputSourceFolderPath(path);
            else
                path = GetInputSourcePath(path);

            // Folder sizes are computed only when this flag is set, because DirSize walks the
            // whole subtree; otherwise a folder reports a size of 0.
            bool calculateSize = binder.CalculateSize;
            List<String> filteredFileFolderList = new List<string>();

            Progress = 10;
            // The eleven column names fix the order of the values passed to CreateRow below; a
            // change to either must be mirrored in the other.
            DataSet fileInfoResultDataSet = new DataSet(new string[] { "Fullname", 
                                                        "Parent",
                                                        "Filename", 
                                                        "Extension", 
                                                        "Size", 
                                                        "IsReadOnly", 
                                                        "CreationTime", 
                                                        "LastAccessTime", 
                                                        "LastWriteTime", 
                                                        "Attributes", 
                                                        "IsDirectory" });
            try
            {
                // The filtered list holds full path strings; each one is later tested as a file
                // first and then as a directory.
                filteredFileFolderList = GetFileAndFolderList(path, binder);
                if( filteredFileFolderList != null && filteredFileFolderList.Count > 0)
                {
                    // The variable and dataset outputs are independent, so when both are
                    // configured the list is walked twice.
                    if (!String.IsNullOrEmpty(resVariable))
                    {
                        // Receives one line per matching entry holding only the single property
                        // selected by FileProperty.
                        StringBuilder allFilesFound = new StringBuilder();
                        

                        foreach (String var in filteredFileFolderList)
                        {
                            String fileOrFolderName = var;
                            
                                // Abort is checked before each entry so a long listing can be
                                // stopped between items.
                                if (IsTaskAborting)
                                    throw new AmAbortException();

                                // Paths that are neither an existing file nor an existing
                                // directory, for example ones deleted since listing, add no line.
                                if (System.IO.File.Exists(fileOrFolderName))
                                {
                                    FileInfo fi = new FileInfo(fileOrFolderName);
                                    // Any FileProperty value not tested below falls through to the
                                    // full path in the final else.
                                    if (actionActionType == FilePropertyType.Directory)
                                        allFilesFound.AppendLine(fi.DirectoryName);
                                    else if (actionActionType == FilePropertyType.Filename)
                                        allFilesFound.AppendLine(fi.Name);
                                    else if (actionActionType == FilePropertyType.Extension)
                                        allFilesFound.AppendLine(fi.Extension);
                                    else if (actionActionType == FilePropertyType.Size)
                                        allFilesFound.AppendLine(fi.Length.ToString());
                                    else if (actionActionType == FilePropertyType.ReadOnly)
                                        allFilesFound.AppendLine(fi.IsReadOnly.ToString()); 
                                    else if (actionActionType == FilePropertyType.CreationTime)
                                        allFilesFound.AppendLine(fi.CreationTime.ToLocalTime().ToString());
                                    else if (actionActionType == FilePropertyType.AccessedTime)
                                        allFilesFound.AppendLine(fi.LastAccessTime.ToLocalTime().ToString());
                                    else if (actionActionType == FilePropertyType.ModifiedTime)
                                        allFilesFound.AppendLine(fi.LastWriteTime.ToLocalTime().ToString());
                                    else if (actionActionType == FilePropertyType.Attributes)
                                        allFilesFound.AppendLine(fi.Attributes.ToString());
                                    else if (actionActionType == FilePropertyType.IsDirectory)
                                        allFilesFound.AppendLine("false");
                                    else
                                        allFilesFound.AppendLine(fi.FullName);
                                }
                                else
                                {
                                    if (System.IO.Directory.Exists(fileOrFolderName))
                                    {
                                        DirectoryInfo di = new DirectoryInfo(fileOrFolderName);
                                        // For a folder, the Directory property means its parent's
                                        // full path, matching what DirectoryName gives for a file.
                                        if (actionActionType == FilePropertyType.Directory)
                                            allFilesFound.AppendLine(di.Parent.FullName);
                                        else if (actionActionType == FilePropertyType.Filename)
                                            allFilesFound.AppendLine(di.Name);
                                        else if (actionActionType == FilePropertyType.Extension)
                                            allFilesFound.AppendLine(di.Extension);
                                        else if (actionActionType == FilePropertyType.Size)
                                        {
                                            // Without size calculation a folder writes 0 instead
                                            // of walking its subtree.
                                            if (calculateSize)
                                                allFilesFound.AppendLine(DirSize(di).ToString());
                                            else
                                                allFilesFound.AppendLine("0");
                                        }
                                        else if (actionActionType == FilePropertyType.ReadOnly)
                                            allFilesFound.AppendLine(string.Empty);
                                        else if (actionActionType == FilePropertyType.CreationTime)
                                            allFilesFound.AppendLine(di.CreationTime.ToLocalTime().ToString());
                                        else if (actionActionType == FilePropertyType.AccessedTime)
                                            allFilesFound.AppendLine(di.LastAccessTime.ToLocalTime().ToString());
                                        else if (actionActionType == FilePropertyType.ModifiedTime)
                                            allFilesFound.AppendLine(di.LastWriteTime.ToLocalTime().ToString());
                                        else if (actionActionType == FilePropertyType.Attributes)
                                            allFilesFound.AppendLine(di.Attributes.ToString());
                                        else if (actionActionType == FilePropertyType.IsDirectory)
                                            allFilesFound.AppendLine("true");
                                        else
                                            allFilesFound.AppendLine(di.FullName);
                                    }
                                }
                            
                        }

                        // An empty char array makes TrimEnd strip trailing white space, removing
                        // the newline left by the last AppendLine; entries a.txt and b.txt with
                        // Filename give "a.txt", a newline, then "b.txt".
                        UpdateVariable(resVariable, allFilesFound.ToString().TrimEnd(new char[0]));
                    }

                    // The dataset output is built separately from the variable output and is
                    // skipped when no dataset name is set.
                    if (!String.IsNullOrEmpty(resDataset))
                    {
                        foreach (string var in filteredFileFolderList)
                        {
                            String fileOrFolderName = var;
                            if (IsTaskAborting)
                                throw new AmAbortException();

                            if (System.IO.File.Exists(fileOrFolderName))
                            {
                                FileInfo fi = new FileInfo(fileOrFolderName);
                                // Arguments follow the column order of fileInfoResultDataSet: full
                                // name, parent, name, extension, size, read-only, the three times,
                                // attributes and the IsDirectory text.
                                fileInfoResultDataSet.Rows.Add(fileInfoResultDataSet.CreateRow(fi.FullName,
                                                                                                fi.DirectoryName, 
                                                                                                fi.Name,
                                                                                                fi.Extension,
                                                                                                fi.Length, 
                                                                                                fi.IsReadOnly, 
                                                                                                fi.CreationTime.ToLocalTime(), 
                                                                                                fi.LastAccessTime.ToLocalTime(), 
                                                                                                fi.LastWriteTime.ToLocalTime(), 
                                                                                                fi.Attributes,
                                                                                                "false" ));

                            }
                            else
                            {
                                if (System.IO.Directory.Exists(fileOrFolderName))
                                {
                                    DirectoryInfo di = new DirectoryInfo(fileOrFolderName);

                                    // Stays 0 unless size calculation is requested, matching the
                                    // variable output's 0 for folders.
                                    long dirSize = 0;
                                    if (calculateSize)
                                        dirSize = DirSize(di); 

                                    // Folder rows hold an empty string in the IsReadOnly column
                                    // and the text true in IsDirectory.
                                    fileInfoResultDataSet.Rows.Add(fileInfoResultDataSet.CreateRow(di.FullName,
                                                                                                    di.Parent.FullName,
                                                                                                    di.Name,
                                                                                                    di.Extension,
                                                                                                    dirSize,
                                                                                                    string.Empty,
                                                                                                    di.CreationTime.ToLocalTime(),
                                                                                                    di.LastAccessTime.ToLocalTime(),
                                                                                                    di.LastWriteTime.ToLocalTime(),
                                                                                                    di.Attributes,
                                                                                                    "true"));
                                }
                            }

                        }

                        // Published only after every entry is added, so an abort mid-loop leaves
                        // the dataset uncreated.
                        CreateDataset(resDataset, fileInfoResultDataSet);
                    }
                }
                else
                {
                    // When nothing matched, an empty dataset with all column headers is still
                    // created before the error is raised.
                    if (!String.IsNullOrEmpty(resDataset))
                    {
                        CreateDataset(resDataset, fileInfoResultDataSet);
                    }
                    // An empty or null list is reported as a NoFilesFound error rather than as an
                    // empty success.
                    throw new ActivityException(FileError.NoFilesFound, R.ErrorGetFileInfoNoFilesFound);
                }

                Progress = 90;
            }
            catch (AmAbortException)
            {
                // Abort and BelveNex exceptions are rethrown unchanged; they must stay ahead of
                // the general clause, which catches everything else.
                throw;
            }
            catch (BelveNexException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Any other failure, such as an I/O or access error while reading entry
                // properties, is wrapped as a general file-system error carrying the original
                // message.
                throw new ActivityException(FileError.GeneralError, R.ErrorFileSystemFailed_f, e.Message);
            }

            Progress = 90;
        }

        /// <summary>
        /// Reports either one property of a single named volume into the result variable, or a
        /// table describing every drive into the result dataset.
        /// </summary>
        private void GetVolumeInformation(GetBinder binder)
        {
            // The volume name is compared exactly against DriveInfo.Name, which on Windows looks
            // like C:\ with a trailing backslash.
            string volumeName = binder.VolumeName;
            VolumeInformation volumeInfoType = binder.VolumeInfo;
            String resVariable = binder.ResultVariable;
            String resDataset = binder.ResultDataset;

            Progress = 30;

            DriveInfo[] drives = null;
            // Drive enumeration is passed through Muffle before the try block, so drives is
            // assigned only if the lambda runs to completion.
            Muffle(() => drives = DriveInfo.GetDrives());

            Progress = 60;

            try
            {
                // A non-empty result variable selects single-volume mode; otherwise all drives go
                // into the dataset.
                if (!String.IsNullOrEmpty(resVariable))
                {
                    Log(R.ActivityRunningFileGetVolumeInfo, volumeName, volumeInfoType, resVariable);

                    String result = string.Empty;
                    // Marks whether any drive's name matched, so a missing volume can be told
                    // apart from a matched drive that produced an empty result.
                    bool getsVolInfo = false;
                    foreach (DriveInfo d in drives)
                    {
                        if (IsTaskAborting)
                            throw new AmAbortException();
                        // The loop does not stop at a match; it keeps checking the remaining
                        // drives and aborting on request.
                        if (d.Name.Equals(volumeName))
                        {
                            getsVolInfo = true;
                            // Drive type is read before the IsReady test because it is available
                            // even for drives not ready for access such as empty removable drives.
                            if (volumeInfoType == VolumeInformation.VolumeType)
                            {
                                result = d.DriveType.ToString();
                            }
                            // All other properties are read only from ready drives; for a drive
                            // that is not ready, result stays empty.
                            if (d.IsReady)
                            {
                                if (volumeInfoType == VolumeInformation.VolumeLabel)
                                {
                                    result = d.VolumeLabel;
                                }
                                else if (volumeInfoType == VolumeInformation.FileSystem)
                                {
                                    result = d.DriveFormat;
                                }
                                else if (volumeInfoType == VolumeInformation.AvailableSpaceforUser)
                                {
                                    // Sizes are reported in kilobytes by integer division, so any
                                    // remainder below 1024 bytes is dropped.
                                    long avail = d.AvailableFreeSpace / 1024;
                                    result = avail.ToString();
                                }
                                else if (volumeInfoType == VolumeInformation.TotalAvailableSpace)
                                {
                                    long free = d.TotalFreeSpace / 1024;
                                    result = free.ToString();
                                }
                                else if (volumeInfoType == VolumeInformation.TotalSizeofDrive)
                                {
                                    long total = d.TotalSize / 1024;
                                    result = total.ToString();
                                }
                                else if (volumeInfoType == VolumeInformation.UsedSpace)
                                {
                                    // Used space is total size minus the space available to the
                                    // current user, so per-user quotas raise it; a
                                    // 1,048,576,000-byte drive with 524,288,000 bytes available
                                    // reports 512,000.
                                    long used = d.TotalSize - d.AvailableFreeSpace;
                                    used = used / 1024;
                                    result = used.ToString();
                                }
                            }
                        }
                    }

                    // Thrown only when no drive name matched; a matched drive that is not ready
                    // still succeeds with an empty result.
                    if (!getsVolInfo)
                    {
                        throw new ActivityException(FileError.PathNotFound, R.ErrorGetVolumeInfoVolumeDoesNotExist);
                    }

                    UpdateVariable(resVariable, result);
                }
                else
                {
                    // Dataset mode ignores the configured volume name and lists every drive.
                    Log(R.ActivityRunningFileGetVolumeInfoAllVolumes, resDataset);

                    // The eight column names fix the order of values passed to CreateRow in both
                    // branches below.
                    DataSet ds = new DataSet(new String[] { "Drive", 
                                                                "VolumeType", 
                                                                "VolumeLabel", 
                                                                "FileSystem", 
                                                                "AvailableSpaceforUser", 
                                                                "TotalAvailableSpace", 
                                                                "TotalSizeofDrive",
                                                                "UsedSpace"});

                    // If drives was never assigned, the dataset is still created, just without
                    // rows.
                    if (drives != null)
                    {
                        long avail = 0;
                        long free = 0;
                        long total = 0;
                        long used = 0;

                        foreach (DriveInfo d in drives)
                        {
                            // Reuses volumeName to hold each drive's own name for its row.
                            volumeName = d.Name;
                            
                            // Only ready drives can report label, file system and sizes.
                            if (d.IsReady)
                            {
                                // All four sizes are in kilobytes using the same formulas as
                                // single-volume mode, so both modes agree for the same drive.
                                avail = d.AvailableFreeSpace / 1024;
                                free = d.TotalFreeSpace / 1024;
                                total = d.TotalSize / 1024;
                                used = d.TotalSize - d.AvailableFreeSpace;
                                used = used / 1024;

                                ds.Rows.Add(ds.CreateRow(volumeName, 
                                                            d.DriveType, 
                                                            d.VolumeLabel, 
                                                            d.DriveFormat,
                                                            avail,
                                                            free,
                                                            total,
                                                            used));
                            }
                            else
                            {
                                // A drive that is not ready still gets a row carrying its name and
                                // type, with empty strings for the other six columns.
                                ds.Rows.Add(ds.CreateRow(volumeName, 
                                                            d.DriveType, 
                                                            "", 
                                                            "", 
                                                            "", 
                                                            "", 
                                                            "",
                                                            ""));
                            }
                            // Abort is checked after the current drive's row has been added.
                            if (IsTaskAborting)
                                throw new AmAbortException();
                        }
                    }
                    // The dataset is published once, after all drives have been processed.
                    CreateDataset(resDataset, ds);
                }
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (BelveNexException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Unexpected errors are wrapped as a general file-system error with the original
                // message, as in the file path.
                throw new ActivityException(FileError.GeneralError, R.ErrorFileSystemFailed_f, e.Message);
            }

            // Progress moves from 30 before enumeration to 60 after it and 90 here on success.
            Progress = 90;
        }

        /// <summary>
        /// Dispatches one step by InfoType and relies on the binder being a GetBinder.
        /// </summary>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            GetBinder binder = args.Binder as GetBinder;

            // Volume mode goes to the drive reader; every other InfoType value goes to the file
            // and folder reader.
            if (binder.InfoType == GetInfoType.Volume)
            {
                GetVolumeInformation(binder);
            }
            else
            {
                GetFileInformation(binder);
            }
        }

        /// <summary>
        /// Translates the binder's options into a FilterConstruct and returns FileFilter's list of
        /// matching paths, folders only in folder mode.
        /// </summary>
        public List<String> GetFileAndFolderList(string inputPath, GetBinder binder)
        {
            List<String> outList = new List<string>();

            try
            {
                // Each filter setting is copied from the binder before FileFilter runs, since the
                // filter is what decides which paths are returned.
                FilterConstruct filter = new FilterConstruct();
                filter.Source = inputPath;
                filter.MatchCase = binder.MatchCase;
                filter.ExcludeMask = binder.ExcludeMask;
                filter.RegularExpression = binder.ExcludeRegularExpression;
                filter.IsOlder = binder.HasIfOlderThan;
                if (filter.IsOlder)
                {
                    // The date expression is parsed with the current culture; text that does not
                    // parse throws, and the caller wraps that as a general file-system error.
                    filter.OlderDateTime = Convert.ToDateTime(binder.IfOlderThan.DateTimeExpression);
                }
                filter.IsNewer = binder.HasIfNewerThan;
                if (filter.IsNewer)
                {
                    filter.NewerDateTime = Convert.ToDateTime(binder.IfNewerThan.DateTimeExpression);
                }
                filter.SubFolder = binder.IncludeSubFolders;
                // File-and-folder mode asks the file list to include folders as well; folder mode
                // is handled by a separate call below.
                if (binder.InfoType == GetInfoType.FileandFolder)
                    filter.BothFileandFolder = true;

                // Attribute conditions are copied only when an attribute filter text is set;
                // otherwise the filter keeps its own defaults for those fields.
                if (!String.IsNullOrEmpty(binder.AttributesBinder.AttributeFilter))
                {
                    // Each attribute setting is passed to the filter as its integer value.
                    filter.Readonly = (int)binder.AttributesBinder.ReadOnly;
                    filter.Archive = (int)binder.AttributesBinder.Archive;
                    filter.System = (int)binder.AttributesBinder.System;
                    filter.Hidden = (int)binder.AttributesBinder.Hidden;
                    filter.Compressed = (int)binder.AttributesBinder.Compression;
                    filter.Encrypted = (int)binder.AttributesBinder.Encryption;
                }

                FileFilter fileFilter = new FileFilter();
                fileFilter.StopExecution = false;
                // Folder mode uses the folders-only listing; file and file-and-folder modes use
                // GetFileList, which honours BothFileandFolder.
                if (binder.InfoType == GetInfoType.Folder)
                    outList = fileFilter.GetOnlyFoldersList(filter);
                else
                    outList = fileFilter.GetFileList(filter);
            }
            catch
            {
                // Rethrows with the original stack trace so the caller's catch clauses decide how
                // the failure is reported.
                throw;
            }

            return outList;
        }
    }
}
