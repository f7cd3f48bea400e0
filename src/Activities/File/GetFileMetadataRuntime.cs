/*
 * Reads Windows Shell detail columns for every file that matches the activity's filter and stores
 * them as one result dataset. ExecuteStep gets the file list from GetFileList and fails if it is
 * empty. It then calls GetMetaData once per file, passing a shared fieldNames dictionary that
 * gathers the union of column names across all files. Each call returns that file's name-to-value
 * map. Rows are then built by walking fieldNames in one key order, so every row's values line up
 * with the columns.
 */
using System;
using System.Collections.Generic;

using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;

using BelveNexEnums = BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Activities.File;
using BelveNex.Plugins.File.Binders.File;


using AmR = BelveNex.Resources.Plugins.File.R;
using BelveNex.Utilities.v10.Filter;
using Shell32;


namespace BelveNex.Plugins.File.Runtime.Activities.File
{
    [ActivityRuntime(Executes = typeof(GetFileMetaDataActivity))]
    public class GetFileMetadataRuntime : ActivityRuntime
    {
        #region ActivityRuntime Implementation
        protected override void ExecuteStep(ExecuteArgs args)
        {
            //Get binder
            GetFileMetadataBinder binder = args.Binder as GetFileMetadataBinder;
             
            string filePath = binder.RFile;
            string resultDataset = binder.RResultDataset;

            Progress = 10;

            Log(AmR.ActivityRunningGetFileMetadata, filePath, resultDataset);

            ///Throw exception when no file is found to loop
            ///get Final list of files

            List<string> filesList = GetFileList(filePath, binder);
            // An empty match list is treated as an error rather than as an empty result, so no
            // dataset is created in that case.
            if (filesList.Count == 0)
            {
                throw new ActivityException(FileError.ErrornofilesFound, AmR.ErrorNoFilesFound);
            }

            // dsResult stays null when no file reported any named column, and that null is what
            // gets passed to CreateDataset.
            DataSet dsResult = null;
            // Only the keys of fieldNames matter; every value is an empty string, so the
            // dictionary works as a set of column names shared by all GetMetaData calls.
            Dictionary<string, string> fieldNames = new Dictionary<string, string>();
            List<Dictionary<string, string>> totaloutput = new List<Dictionary<string, string>>();

            Progress = 30;

            // Aborts and the plugin's own exceptions pass through unchanged, while any other
            // failure while reading metadata becomes a file-system ActivityException carrying the
            // original message; GetFileList runs before this block, so its exceptions are not
            // wrapped.
            try
            {
                foreach (string file in filesList)
                {
                    totaloutput.Add(GetMetaData(fieldNames, file));
                    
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
                throw new ActivityException(FileError.ErrorFileSystemFailed, AmR.ErrorFileSystemFailed_f, ex.Message);
            }

            if (fieldNames.Count > 0)
            {
                // The columns come from the same key enumeration used for each row below, and
                // fieldNames is no longer changed, so column i and value i always refer to the
                // same name.
                string[] cols = new string[fieldNames.Keys.Count];
                fieldNames.Keys.CopyTo(cols, 0);
                dsResult = new DataSet(cols);
                foreach (Dictionary<string, string> record in totaloutput)
                {
                    List<String> values = new List<string>();
                    foreach (string key in fieldNames.Keys)
                    {
                        string nVal = String.Empty;
                        // A column this file did not report is left empty.
                        if (!record.TryGetValue(key, out nVal))
                            nVal = String.Empty;
                        values.Add(nVal);
                    }
                    dsResult.Rows.Add(dsResult.CreateRow(values.ToArray()));
                }
            }
            
            CreateDataset(resultDataset, dsResult);

            Progress = 90;

        }
       
        #endregion

        #region Get MetaData
        private static Dictionary<string, string> GetMetaData(Dictionary<string, string> fieldNames, string filename)
        {
            Dictionary<string, string> metadata = new Dictionary<string, string>();
            // A new Shell.Application COM object is created through late binding for each file;
            // the namespace is the file's directory, and ParseName then finds the file inside it.
            object objShellApp = Microsoft.VisualBasic.Interaction.CreateObject("Shell.application");
            Folder objFolder = ((IShellDispatch)objShellApp).NameSpace(System.IO.Path.GetDirectoryName(filename));
            FolderItem objFile = objFolder.ParseName(System.IO.Path.GetFileName(filename));

            // Walks column indices 0 through 32766; GetDetailsOf with a null item yields the
            // column's header name, and indices without a header give an empty string and are
            // skipped.
            for (int i = 0; i < 32767; i++)
            {
                string fieldname = objFolder.GetDetailsOf(null, i);
                if (!string.IsNullOrEmpty(fieldname))
                {
                    // Header names are made identifier-like by turning space, hyphen, slash, dot
                    // and apostrophe into underscores, e.g. "Date modified" becomes
                    // "Date_modified".
                    fieldname = fieldname.Replace(' ', '_');
                    fieldname = fieldname.Replace('-', '_');
                    fieldname = fieldname.Replace('/', '_');
                    fieldname = fieldname.Replace('.', '_');
                    fieldname = fieldname.Replace('\'', '_');
                    // Two different headers can sanitize to the same name; both fieldNames and
                    // metadata keep only the first one seen, so a later column with that name is
                    // dropped for this file.
                    if (!fieldNames.ContainsKey(fieldname))
                        fieldNames.Add(fieldname, string.Empty);
                    string fieldvalue = objFolder.GetDetailsOf(objFile, i);
                    if (!metadata.ContainsKey(fieldname))
                        metadata.Add(fieldname, fieldvalue);
                    
                }
            }
            return metadata;
        }
        #endregion
        #region GetFileList
        /// <summary>
        /// Get all files and folders.
        /// </summary>
        /// <returns>List of all files and folders.</returns>
        private List<string> GetFileList(string inputPath, GetFileMetadataBinder binder)
        {
            List<string> filesList = new List<string>();

            FilterConstruct filter = new FilterConstruct();

            filter.Source = inputPath;
            filter.MatchCase = binder.MatchCase;
            filter.ExcludeMask = binder.ExcludeMask;
            filter.RegularExpression = binder.ExcludeRegularExpression;

            // The older bound is converted only when HasIfOlderThan is set, so an unset bound is
            // never read; the newer bound below follows the same rule.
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

            // Attribute settings are copied into the filter only when an attribute filter string
            // is present; otherwise the filter keeps its own defaults.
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
            filesList = fileFiltering.GetFileList(filter);

            return filesList;
        }
        #endregion
    }
}
