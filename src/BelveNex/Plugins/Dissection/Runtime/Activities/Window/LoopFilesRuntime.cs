/*
 * Loops over the files and folders matched by a path and filter settings. Each iteration receives
 * an item's name in a variable and, optionally, a one-row dataset of its properties. Reset
 * resolves the input with GetInputSourcePath, gets matching paths from GetFileAndFolderList, turns
 * each into a FileInfoConstruct snapshot, sorts the snapshots if asked and stores them in a
 * LoopParam. MoveNext advances the LoopParam's Index from -1, and ExecuteIteration reads the item
 * at that Index. Every iteration therefore sees the snapshot taken in Reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;

using BelveNexEnums = BelveNex.Plugins.File.Actions;
using FileConst = BelveNex.Plugins.File.Actions.FileError;
using BelveNex.Plugins.File.Activities.File;
using BelveNex.Plugins.File.Binders.File;
using BelveNex.Plugins.File.Runtime;
using BelveNex.Plugins.File.Runtime.Core;
using AmR = BelveNex.Resources.Plugins.File.R;
using BelveNex.Utilities.v10.Filter;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.Window
{
    [ActivityRuntime(Executes = typeof(LoopFilesActivity))]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class LoopFilesRuntime : LoopingActivityRuntime 
    {
        #region LoopingActivityRuntime Implementation

        protected override void Reset(LoopArgs args)
        {
            LoopFilesBinder loopFilesBinder = (LoopFilesBinder)args.Binder;

            Log(AmR.LoopingFiles, loopFilesBinder.Folder);

            // An abort requested before the start is raised here, and the scan below checks again
            // for each path.
            if (IsTaskAborting)
                throw new AmAbortException();

            Progress = 35;

            List<FileInfoConstruct> files = new List<FileInfoConstruct>();
            List<string> filesList = new List<string>();

            // Path resolution and filtering run inside this try; abort and plugin exceptions keep
            // their type, and anything else from listing or reading file details becomes a
            // file-system ActivityException with the original message.
            try
            {                
                filesList = GetFileAndFolderList(
                                    GetInputSourcePath(loopFilesBinder.RFolder), loopFilesBinder);
                if (filesList != null && filesList.Count > 0)
                {
                    foreach (var item in filesList)
                    {
                        if (IsTaskAborting)
                            throw new AmAbortException();

                        // Each path is classified by what exists on disk at this moment; a path
                        // that is neither an existing file nor an existing folder is skipped
                        // without error.
                        if (System.IO.File.Exists(item))
                        {
                            FileInfoConstruct fileinfoconstruct = new FileInfoConstruct();
                            FileInfo fileinfo = new FileInfo(item);
                            
                            // OnlyFileName selects the bare name, e.g. "report.txt", instead of
                            // the full path, and this also decides what sorting by name compares.
                            if (!loopFilesBinder.OnlyFileName)
                                fileinfoconstruct.Name = fileinfo.FullName;
                            else
                                fileinfoconstruct.Name = fileinfo.Name;

                            fileinfoconstruct.Size = fileinfo.Length;
                            fileinfoconstruct.CreatedOn = fileinfo.CreationTime;
                            fileinfoconstruct.ModifiedOn = fileinfo.LastWriteTime;
                            fileinfoconstruct.AccessedOn = fileinfo.LastAccessTime;
                            fileinfoconstruct.IsFolder = false;
                            fileinfoconstruct.IsReadOnly = fileinfo.IsReadOnly;
                            // Each attribute flag is set only when its bit is present in the
                            // file's attributes; otherwise it is left untouched.
                            if ((fileinfo.Attributes & FileAttributes.Compressed) == FileAttributes.Compressed)
                            { 
                                fileinfoconstruct.IsCompressed = true; 
                            }
                            if ((fileinfo.Attributes & FileAttributes.Archive) == FileAttributes.Archive)
                            { 
                                fileinfoconstruct.IsArchive = true;
                            }
                            if ((fileinfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                            {
                                fileinfoconstruct.IsHidden = true; 
                            }
                            if ((fileinfo.Attributes & FileAttributes.System) == FileAttributes.System)
                            {
                                fileinfoconstruct.IsSystem = true;
                            }
                            // Only files are probed for accessibility; folders get IsAccessible
                            // true below without a check.
                            fileinfoconstruct.IsAccessible = BelveNex.Plugins.File.Runtime.Utilities.IsFileAccessible(item);
                            
                            files.Add(fileinfoconstruct);
                        }
                        else if (Directory.Exists(item))
                        {
                            DirectoryInfo dInfo = new DirectoryInfo(item);
                            FileInfoConstruct fileinfoContent = new FileInfoConstruct();

                            //Name, Size, CreatedOn, AccessedOn, ModifiedOn,IsFolder, IsReadOnly, IsArchive, IsSystem, IsHidden, 
                            //IsCompressed, IsAccessible
                            if (!loopFilesBinder.OnlyFileName)
                                fileinfoContent.Name = dInfo.FullName;
                            else
                                fileinfoContent.Name = dInfo.Name;
                            // Folders carry size 0 and IsReadOnly false whatever their real state,
                            // so sorting by size places them alongside empty files.
                            fileinfoContent.Size = 0;
                            fileinfoContent.CreatedOn = dInfo.CreationTime;
                            fileinfoContent.ModifiedOn = dInfo.LastWriteTime;
                            fileinfoContent.AccessedOn = dInfo.LastAccessTime;
                            fileinfoContent.IsFolder = true;
                            fileinfoContent.IsReadOnly = false;
                            if ((dInfo.Attributes & FileAttributes.Compressed) == FileAttributes.Compressed)
                            {
                                fileinfoContent.IsCompressed = true;
                            }
                            if ((dInfo.Attributes & FileAttributes.Archive) == FileAttributes.Archive)
                            {
                                fileinfoContent.IsArchive = true;
                            }
                            if ((dInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                            {
                                fileinfoContent.IsHidden = true;
                            }
                            if ((dInfo.Attributes & FileAttributes.System) == FileAttributes.System)
                            {
                                fileinfoContent.IsSystem = true;
                            }
                            fileinfoContent.IsAccessible = true;                            
                            
                            files.Add(fileinfoContent);
                        }
                    }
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
            catch (Exception ex)
            {
                throw new ActivityException(FileConst.ErrorFileSystemFailed,
                                            AmR.ErrorFileSystemFailed_f, ex.Message);
            }

            // Sorting works on the finished snapshot, and Descending uses the same comparison with
            // its sign flipped; List.Sort is not stable, so items with equal keys may end up in
            // any relative order.
            if (loopFilesBinder.Sorting != BelveNexEnums.LoopSort.NoSort)
            {
                Log(AmR.SortingItems);
                
                Progress = 55;

                // Names are compared with string.Compare, which is culture-sensitive and
                // case-sensitive, so the order depends on the current culture.
                if (loopFilesBinder.SortOn == BelveNexEnums.SortOn.Name)
                    files.Sort((w1, w2) => 
                       { int i = string.Compare(w1.Name, w2.Name); 
                        return loopFilesBinder.Sorting == BelveNexEnums.LoopSort.Ascending 
                            ? ( i) : (-i) ; });
                else if (loopFilesBinder.SortOn == BelveNexEnums.SortOn.Created)
                    files.Sort((w1, w2) => 
                       {
                        int i = DateTime.Compare(w1.CreatedOn, w2.CreatedOn); return loopFilesBinder.Sorting == BelveNexEnums.LoopSort.Ascending ? (i) : (-i);
                       });
                else if (loopFilesBinder.SortOn == BelveNexEnums.SortOn.Modified)
                    files.Sort((w1, w2) =>
                       {
                           int i = DateTime.Compare(w1.ModifiedOn, w2.ModifiedOn); return loopFilesBinder.Sorting == BelveNexEnums.LoopSort.Ascending ? (i) : (-i);
                       });
                else if (loopFilesBinder.SortOn == BelveNexEnums.SortOn.Size)
                    files.Sort((w1, w2) =>
                       {
                           // Sizes compare as long values, so ascending order gives, for example,
                           // 0, 512, 2048, with folders at 0.
                           int i = (w1.Size).CompareTo(w2.Size); return loopFilesBinder.Sorting == BelveNexEnums.LoopSort.Ascending ? (i) : (-i);
                       });
            }

            // The remaining 40 progress points are spread with integer division: 10 items give 4
            // each and reach 100, 7 items give 5 each and end at 95, and more than 40 items give
            // 0.
            Progress = 60;

            int increment = 1;
            if (files.Count != 0)
                increment = (100 - Progress) / files.Count;

            args.LoopParameter = new LoopParam()
            {
                Index       = -1,
                Items       = files,
                Increment   = increment
            };
        }

        /// <summary>
        /// Index is advanced before the bound check, so it sits one past the last item once this
        /// returns false.
        /// </summary>
        protected override bool MoveNext(LoopState state)
        {
            LoopParam lParam = (LoopParam)state.LoopParameter;

            // Return 'true' if there are more elements to move to
            return (++lParam.Index < lParam.Items.Count);
        }

        protected override void ExecuteIteration(LoopState state)
        {
            LoopParam lParam = (LoopParam)state.LoopParameter;
            LoopFilesBinder loopActivityBinder = (LoopFilesBinder)state.Binder;

            Progress += lParam.Increment;
            
            FileInfoConstruct item = lParam.Items[lParam.Index];

            // The variable and dataset outputs are independent; each is written only when its name
            // is set, and both can be written in the same iteration.
            if (!string.IsNullOrEmpty(loopActivityBinder.ResultVariable))
                UpdateVariable(loopActivityBinder.ResultVariable, item.Name);

            if (!string.IsNullOrEmpty(loopActivityBinder.ResultDataset))
            {
                // A new one-row dataset is built on every iteration, so the named dataset holds
                // only the current item; the flag columns get YES or NO text, while the name, size
                // and dates are passed as their own values.
                string[] cols = new string[] { 
                                   "Name", "Size", "CreatedOn", "ModifiedOn","AccessedOn",
                                   "IsFolder", "IsReadOnly", "IsArchive", "IsSystem","IsHidden",
                                   "IsCompressed","IsAccessible"};

                DataSet dsResult = new DataSet(cols);

                dsResult.AddRow(new Object[] { item.Name,item.Size,item.CreatedOn,item.ModifiedOn,item.AccessedOn,
                                              item.IsFolder ?"YES":"NO",
                                              item.IsReadOnly ?"YES":"NO",
                                              item.IsArchive ?"YES":"NO",
                                              item.IsSystem ?"YES":"NO",
                                              item.IsHidden ?"YES":"NO",
                                              item.IsCompressed ?"YES":"NO",
                                              item.IsAccessible ?"YES":"NO"});

                CreateDataset(loopActivityBinder.ResultDataset, dsResult);
            }
        }

        #endregion        

        #region -- Loop Parameters --

        private class LoopParam
        {
            public List<FileInfoConstruct> Items { get; set; }
            public int Increment { get; set; }
            public int Index { get; set; }
        }

        #endregion
        #region - GetFileAndFolderList -
        /// <summary>
        /// Get all files and folders.
        /// </summary>
        /// <returns>List of all files and folders.</returns>
        public List<string> GetFileAndFolderList(string inputPath, LoopFilesBinder binder)
        {
            List<string> filesList = new List<string>();
            try
            {
                FilterConstruct filter = new FilterConstruct();

                filter.Source = inputPath;
                filter.MatchCase = binder.MatchCase;
                filter.ExcludeMask = binder.ExcludeMask;
                filter.RegularExpression = binder.ExcludeRegularExpression;

                // Each date bound is converted only when its Has flag is set, so an unset bound is
                // never read.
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

                filter.SubFolder = binder.IncludeSubFolders;
                // Mode decides the listing: FilesandFolders asks the filter for both kinds,
                // OnlyFolders uses the folders-only listing, and any other mode uses the plain
                // file listing.
                if (binder.Mode == BelveNexEnums.Mode.FilesandFolders) filter.BothFileandFolder = true;

                // Attribute settings are copied into the filter only when an attribute filter
                // string is present.
                if (!string.IsNullOrEmpty(binder.AttributesBinder.AttributeFilter))
                {
                    filter.Readonly = (int)binder.AttributesBinder.ReadOnly;
                    filter.Archive = (int)binder.AttributesBinder.Archive;
                    filter.System = (int)binder.AttributesBinder.System;
                    filter.Hidden = (int)binder.AttributesBinder.Hidden;
                    filter.Compressed = (int)binder.AttributesBinder.Compression;
                    filter.Encrypted = (int)binder.AttributesBinder.Encryption;
                }

                FileFilter fileFiltering = new FileFilter();
                fileFiltering.StopExecution = false;

                if (binder.Mode == BelveNexEnums.Mode.OnlyFolders)
                    filesList = fileFiltering.GetOnlyFoldersList(filter);
                else 
                    filesList = fileFiltering.GetFileList(filter);
            }
            catch
            {
                throw;
            }
            return filesList;
        }
        #endregion
        #region-------------GetInputSourcePath-----------------



        /// <summary>
        /// Turns the folder input into a pattern for the filter; text split on '|' is treated as
        /// separate entries, and only the first entry is checked.
        /// </summary>
        protected string GetInputSourcePath(string inputSourcePath)
        {
            // A plain existing folder becomes a match-all pattern, e.g. C:\Data turns into
            // C:\Data\*.
            if (!inputSourcePath.Contains("|") && System.IO.Directory.Exists(inputSourcePath))
            {
                inputSourcePath = System.IO.Path.Combine(inputSourcePath, "*");
            }

            string[] FileAndFolderPath = inputSourcePath.Split('|');
            // The directory of the first entry must exist; otherwise ErrorFolderNotExist is
            // raised, naming that directory.
            var dir = System.IO.Path.GetDirectoryName(FileAndFolderPath[0]);
            
            if (!string.IsNullOrEmpty(dir))
            {
                if (!System.IO.Directory.Exists(dir))
                {
                    throw new ActivityException(FileConst.ErrorFolderNotExist,
                                                AmR.ErrorFolderNotExist_f, dir);
                }
            }
            else
            {
                // With no directory part, the input is taken as relative to the current directory.
                // "*.txt" becomes "<current>\*.txt" through Path.Combine. "a.txt|b.txt" is
                // prefixed as a whole, giving "<current>\a.txt|b.txt", so only the first entry
                // changes.
                if (!inputSourcePath.Contains("|"))
                {
                    inputSourcePath = System.IO.Path.Combine(System.Environment.CurrentDirectory, inputSourcePath);

                }
                else
                {
                    inputSourcePath = System.Environment.CurrentDirectory + System.IO.Path.DirectorySeparatorChar + inputSourcePath;
                }
                
               
            }
            return inputSourcePath;
        }



        #endregion

    }
}
