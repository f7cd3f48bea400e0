/*
 * Evaluates a conditional file activity by resolving the binder's path into a filter source and
 * asking the file filter for matching files. It then turns the count, or each file's
 * accessibility, into a true/false result according to the binder's mode. GetInputSourcePath
 * normalises the path: an existing folder gets a wildcard and a bare name gets the current
 * directory. GetFileList copies the binder's mask, date and attribute options onto a
 * FilterConstruct, and Evaluate interprets the returned list. When a result dataset name is set, a
 * row describing each matched file is published under that name.
 */
using System;
using System.Collections.Generic;
using System.IO;

using AM = BelveNex.Plugins.File;
using RU = BelveNex.Plugins.Runtime;
using Args = BelveNex.Plugins.Runtime.EvaluateArgs;
using Support = BelveNex.Utilities.v10;
using APT = BelveNex.Plugins.Types;
using R = BelveNex.Resources.Plugins.File.R;
using Binders = BelveNex.Plugins.File.Binders.File;
using FilterConstruct = BelveNex.Utilities.v10.Filter.FilterConstruct;
using FileFilter = BelveNex.Utilities.v10.Filter.FileFilter;
using FileSystemConstruct = BelveNex.Utilities.v10.FileSystemConstruct;


namespace BelveNex.Plugins.File.Runtime.Activities.File
{
    [RU.ActivityRuntime(Executes = typeof(AM.Activities.File.IfFileExistsActivity))]
    public class IfFileExistsRuntime : RU.ConditionalActivityRuntime
    {
        /// <summary>
        /// Returns false unless the mode's condition holds. NONE needs an empty list, EXIST needs
        /// at least one match, ACCESSIBLE needs at least one accessible match, and any other mode
        /// needs at least one inaccessible match. A null list from the filter yields false in every
        /// mode.
        /// </summary>
        protected override bool Evaluate(Args args)
        {
            bool result = false;

            Binders.IfFileExistsBinder binder = (Binders.IfFileExistsBinder)args.Binder;
            Log(R.ActivityRunningIfFileExists, binder.File, binder.Mode);
            // Checked before path resolution or filtering, so an abort request stops the activity
            // before any file-system work starts.
            if (IsTaskAborting)
                throw new RU.AmAbortException();

            Progress = 35;
            List<string> fileList = new List<string>();
            try
            {
                // Build source path and get the matching files
                fileList = GetFileList(GetInputSourcePath(binder.RFile), binder);

                Progress = 60;

                if (binder.Mode == Actions.FileExistMode.NONE)
                {
                    // A null list is not treated as "no files"; only a non-null, empty list makes
                    // NONE true.
                    if (fileList != null && fileList.Count == 0)
                    {
                        result = true;
                    }
                }
                else
                {
                    if (fileList != null && fileList.Count > 0)
                    {
                        // In EXIST mode the non-empty list already decides the result, so the loop
                        // below runs only to fill the optional dataset.
                        if (binder.Mode == Actions.FileExistMode.EXIST)
                        {
                            result = true;
                            // A null or empty dataset name means no dataset is built or published.
                            if (!string.IsNullOrEmpty(binder.ResultDataset))
                            {
                                // Create file Sprecification Dataset
                                APT.DataSet resultDataset = new APT.DataSet("Name", "Size", "CreatedOn", "ModifiedOn", "AccessedOn", "IsFolder", "IsReadOnly", "IsArchive", "IsSystem", "IsHidden", "IsCompressed", "IsAccessible");
                                foreach (string file in fileList)
                                {
                                    if (IsTaskAborting)
                                        throw new RU.AmAbortException();

                                    // Rows are written only for entries that exist as files.
                                    // Entries that fail this check are skipped here but still
                                    // counted toward the EXIST result set above.
                                    if (System.IO.File.Exists(file))
                                    {
                                        Core.FileInfoConstruct fileInfoConstruct = new Core.FileInfoConstruct();
                                        FileInfo fInfo = new FileInfo(file);
                                        fileInfoConstruct.Name = fInfo.FullName;
                                        fileInfoConstruct.Size = fInfo.Length;

                                        fileInfoConstruct.CreatedOn = fInfo.CreationTime;
                                        fileInfoConstruct.ModifiedOn = fInfo.LastWriteTime;
                                        fileInfoConstruct.AccessedOn = fInfo.LastAccessTime;
                                        fileInfoConstruct.IsFolder = false;
                                        fileInfoConstruct.IsReadOnly = fInfo.IsReadOnly;

                                        // FileAttributes is a flags enum, so each flag is tested
                                        // with a bitwise AND. For example, Archive | Hidden sets
                                        // both IsArchive and IsHidden.
                                        if ((fInfo.Attributes & FileAttributes.Compressed) == FileAttributes.Compressed)
                                            fileInfoConstruct.IsCompressed = true;

                                        if ((fInfo.Attributes & FileAttributes.Archive) == FileAttributes.Archive)
                                            fileInfoConstruct.IsArchive = true;

                                        if ((fInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                                            fileInfoConstruct.IsHidden = true;

                                        if ((fInfo.Attributes & FileAttributes.System) == FileAttributes.System)
                                            fileInfoConstruct.IsSystem = true;

                                        // Accessibility is computed per file here only for the
                                        // dataset. In the accessibility modes below, the same call
                                        // also decides the result.
                                        fileInfoConstruct.IsAccessible = Utilities.IsFileAccessible(file);

                                        // Boolean columns are written as the strings YES/NO, in
                                        // the same order as the dataset header above.
                                        resultDataset.AddRow(fileInfoConstruct.Name,
                                            fileInfoConstruct.Size,
                                            fileInfoConstruct.CreatedOn,
                                            fileInfoConstruct.ModifiedOn,
                                            fileInfoConstruct.AccessedOn,
                                            fileInfoConstruct.IsFolder ? "YES" : "NO",
                                            fileInfoConstruct.IsReadOnly ? "YES" : "NO",
                                            fileInfoConstruct.IsArchive ? "YES" : "NO",
                                            fileInfoConstruct.IsSystem ? "YES" : "NO",
                                            fileInfoConstruct.IsHidden ? "YES" : "NO",
                                            fileInfoConstruct.IsCompressed ? "YES" : "NO",
                                            fileInfoConstruct.IsAccessible ? "YES" : "NO");

                                    }
                                }
                                // Published once, after every existing file has been added, under
                                // the name given in the binder.
                                CreateDataset(binder.ResultDataset, resultDataset);
                            }

                        }
                        else
                        {
                            // ACCESSIBLE and every other non-NONE, non-EXIST mode share this loop.
                            // The dataset stays null unless a name was given, and every later use
                            // is guarded by the same name check.
                            APT.DataSet resultDataset = null;

                            if (!string.IsNullOrEmpty(binder.ResultDataset))
                                resultDataset = new APT.DataSet("Name", "Size", "CreatedOn", "ModifiedOn", "AccessedOn", "IsFolder", "IsReadOnly", "IsArchive", "IsSystem", "IsHidden", "IsCompressed", "IsAccessible");
                            // Create file Sprecification Dataset
                            foreach (string file in fileList)
                            {
                                if (IsTaskAborting)
                                    throw new RU.AmAbortException();

                                // The FileInfo properties are read only for entries that pass the
                                // File.Exists check further down.
                                FileInfo fInfo = new FileInfo(file);
                                bool isFileAccessible = Utilities.IsFileAccessible(file);

                                // The result is ORed across files, so one qualifying file is
                                // enough. For example, with three files where only the second is
                                // accessible, ACCESSIBLE mode gives true, and the other mode also
                                // gives true because the first and third are not accessible.
                                if (binder.Mode == Actions.FileExistMode.ACCESSIBLE)
                                    result |= isFileAccessible;
                                else
                                    result |= !isFileAccessible;

                                if (!string.IsNullOrEmpty(binder.ResultDataset))
                                {

                                    // Rows are added only for existing files, while the result
                                    // above counts every listed entry.
                                    if (System.IO.File.Exists(file))
                                    {
                                        Core.FileInfoConstruct fileInfoConstruct = new Core.FileInfoConstruct();
                                        fileInfoConstruct.Name = fInfo.FullName;
                                        fileInfoConstruct.Size = fInfo.Length;

                                        fileInfoConstruct.CreatedOn = fInfo.CreationTime;
                                        fileInfoConstruct.ModifiedOn = fInfo.LastWriteTime;
                                        fileInfoConstruct.AccessedOn = fInfo.LastAccessTime;
                                        fileInfoConstruct.IsFolder = false;
                                        fileInfoConstruct.IsReadOnly = fInfo.IsReadOnly;

                                        if ((fInfo.Attributes & FileAttributes.Compressed) == FileAttributes.Compressed)
                                            fileInfoConstruct.IsCompressed = true;

                                        if ((fInfo.Attributes & FileAttributes.Archive) == FileAttributes.Archive)
                                            fileInfoConstruct.IsArchive = true;

                                        if ((fInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                                            fileInfoConstruct.IsHidden = true;

                                        if ((fInfo.Attributes & FileAttributes.System) == FileAttributes.System)
                                            fileInfoConstruct.IsSystem = true;

                                        // Reuses the accessibility already computed for the
                                        // result, so each file is probed once.
                                        fileInfoConstruct.IsAccessible = isFileAccessible;

                                        resultDataset.AddRow(fileInfoConstruct.Name,
                                            fileInfoConstruct.Size,
                                            fileInfoConstruct.CreatedOn,
                                            fileInfoConstruct.ModifiedOn,
                                            fileInfoConstruct.AccessedOn,
                                            fileInfoConstruct.IsFolder ? "YES" : "NO",
                                            fileInfoConstruct.IsReadOnly ? "YES" : "NO",
                                            fileInfoConstruct.IsArchive ? "YES" : "NO",
                                            fileInfoConstruct.IsSystem ? "YES" : "NO",
                                            fileInfoConstruct.IsHidden ? "YES" : "NO",
                                            fileInfoConstruct.IsCompressed ? "YES" : "NO",
                                            fileInfoConstruct.IsAccessible ? "YES" : "NO");

                                    }
                                }
                            }

                            // A name being set is also the only case where resultDataset is
                            // non-null.
                            if (!string.IsNullOrEmpty(binder.ResultDataset)) CreateDataset(binder.ResultDataset, resultDataset);

                        }


                    }
                }
            }
            catch (RU.AmAbortException) { throw; }
            catch (BelveNexException) { throw; }
            catch (Exception ex)
            {

                // Any other failure, such as an I/O error or an unparsable date from GetFileList,
                // is wrapped as an Unknown file error carrying the original message.
                throw new ActivityException(AM.Actions.FileError.Unknown, R.ErrorFileSystemFailed_f, ex.Message);
            }

            // Reached only on success; an exception leaves Progress at its last value.
            Progress = 90;
            return result;
        }

        /// <summary>
        /// Turns the binder's path into the filter's source string. An existing folder with no '|'
        /// becomes folder\*, so C:\Data becomes C:\Data\* and every file in it is a candidate.
        /// </summary>
        protected string GetInputSourcePath(string inputSourcePath)
        {
            if (!inputSourcePath.Contains("|") && Directory.Exists(inputSourcePath))
                inputSourcePath = Path.Combine(inputSourcePath, "*");

            // A '|' separates several entries. Only the first entry's folder part is validated or
            // used to decide whether the current directory is prefixed.
            string[] inputSourcePaths = inputSourcePath.Split('|');

            //if a folder is given then dont add default directory
            string folderName = Path.GetDirectoryName(inputSourcePaths[0]);


            // When the first entry names a folder, that folder must already exist. A bare name
            // such as report.txt has no folder part and gets the current directory instead:
            // Path.Combine for a single name, or plain concatenation for a '|' list, where the
            // prefix lands only before the first entry.
            if (!String.IsNullOrEmpty(folderName))
            {

                if (!Directory.Exists(folderName))
                {
                    throw new ActivityException(AM.Actions.FileError.SourceFolderDoesNotExist, R.ErrorFolderNotExist_f, folderName);
                }
            }
            else
            {
                // default working directory
                if (!inputSourcePath.Contains("|"))
                    inputSourcePath = Path.Combine(Environment.CurrentDirectory, inputSourcePath);
                else
                    inputSourcePath = Environment.CurrentDirectory + Path.DirectorySeparatorChar + inputSourcePath;
            }

            return inputSourcePath;
        }

        /// <summary>
        /// Copies the binder's options onto a FilterConstruct and lets FileFilter produce the
        /// matching paths. The returned list replaces the empty one allocated at the top.
        /// </summary>
        private List<string> GetFileList(string inputPath, Binders.IfFileExistsBinder binder)
        {
            List<string> lstFilters = new List<string>();

            // Prepare filter (based on Souce folder/mask
            FilterConstruct filter = new FilterConstruct();
            filter.Source = inputPath;
            FileFilter configFilter = new FileFilter { StopExecution = false };

            // Setup filter options
            filter.MatchCase = binder.MatchCase;
            filter.ExcludeMask = binder.ExcludeMask;
            filter.RegularExpression = binder.ExcludeRegularExpression;

            // Older/Newer options (date/time, dates)
            filter.IsOlder = binder.HasIfOlderThan;
            // Date expressions are parsed with Convert.ToDateTime, which uses the current culture
            // and throws FormatException on text it cannot parse. Evaluate wraps that as an
            // Unknown file error.
            if (filter.IsOlder)
                filter.OlderDateTime = Convert.ToDateTime(binder.IfOlderThan.DateTimeExpression);
            filter.IsNewer = binder.HasIfNewerThan;
            if (filter.IsNewer)
                filter.NewerDateTime = Convert.ToDateTime(binder.IfNewerThan.DateTimeExpression);


            // Recursion follows the binder here, whereas the folder activity's list forces it off.
            filter.SubFolder = binder.IncludeSubFolders;

            // attributes that are used as part of the matching process
            if (!string.IsNullOrEmpty(binder.AttributesBinder.AttributeFilter))
            {
                // Attribute options are copied only when an attribute filter string is set;
                // otherwise the FilterConstruct keeps its own values for these fields. Each binder
                // value is cast to int for the filter.
                filter.Readonly = (int)binder.AttributesBinder.ReadOnly;
                filter.Archive = (int)binder.AttributesBinder.Archive;
                filter.System = (int)binder.AttributesBinder.System;
                filter.Hidden = (int)binder.AttributesBinder.Hidden;
                filter.Compressed = (int)binder.AttributesBinder.Compression;
                filter.Encrypted = (int)binder.AttributesBinder.Encryption;
            }


            // get the actual list usin the filter
            lstFilters = configFilter.GetFileList(filter);

            return lstFilters;
        }

    }
}
