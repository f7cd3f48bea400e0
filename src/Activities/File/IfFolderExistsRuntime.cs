/*
 * Evaluates a conditional folder activity by resolving the binder's folder path, with relative
 * names taken against the current directory. The result is true when the folder exists in YES
 * mode, or when it is missing in any other mode. GetInputSourceFolderPath only normalises the path
 * and, unlike the file variant, never throws for a missing parent folder. GetOnlyFoldersList
 * builds the same kind of filter as the file activity, but with subfolder search off. Exceptions
 * are written to debug output and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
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
    [RU.ActivityRuntime(Executes = typeof(AM.Activities.File.IfFolderExistsActivity))]
    public class IfFolderExistsRuntime : RU.ConditionalActivityRuntime
    {
        /// <summary>
        /// No list is filtered here; the result rests on a single Directory.Exists call against the
        /// resolved path.
        /// </summary>
        protected override bool Evaluate(Args args)
        {
            bool result = false;

            Binders.IfFolderExistsBinder binder = (Binders.IfFolderExistsBinder)args.Binder;
            Log(R.ActivityRunningIfFolderExists, binder.Folder, binder.Mode);
            if (IsTaskAborting)
                throw new RU.AmAbortException();

            Progress = 35;
            List<string> folderList = new List<string>();
            // Abort and BelveNex exceptions are rethrown unchanged; anything else becomes an
            // ActivityException carrying the Unknown file error and the original message.
            try
            {
                // Build source folder path
                string sourceParent = GetInputSourceFolderPath(binder.RFolder);

                Progress = 60;

                // YES and the other modes are exact opposites, so for a given path exactly one of
                // them yields true.
                if (binder.Mode == Actions.FolderExistMode.YES)
                {
                    if (Directory.Exists(sourceParent))
                    {
                        result = true;
                    }
                }
                else
                {
                    if (!Directory.Exists(sourceParent))
                    {
                        result = true;
                    }
                }



            }
            catch (RU.AmAbortException ex)
            {
                // Debug.WriteLine is compiled only in DEBUG builds, so release builds just
                // rethrow. A bare throw keeps the original stack trace.
                Debug.WriteLine(string.Format("{0}->{1} : {2}:", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "AmAbortException:" + ex.Message));
                throw;
            }
            catch (BelveNexException ex)
            {
                Debug.WriteLine(string.Format("{0}->{1} : {2}:", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "BelveNexException:" + ex.Message));
                throw;
            }
            catch (Exception ex)
            {

                throw new ActivityException(AM.Actions.FileError.Unknown, R.ErrorFileSystemFailed_f, ex.Message);
            }

            Progress = 90;
            return result;
        }

        /// <summary>
        /// Returns an existing folder with no '|' unchanged. Otherwise the path is kept if its
        /// first entry has a folder part, or prefixed with the current directory if it is a bare
        /// name.
        /// </summary>
        protected string GetInputSourceFolderPath(string inputSourcePath)
        {
            if (!inputSourcePath.Contains("|") && Directory.Exists(inputSourcePath))
                return inputSourcePath;


            // Trimming makes GetDirectoryName treat the last segment as a name. Missing\ would
            // give the folder part Missing and be returned as-is, while Missing gives an empty
            // folder part and becomes the current directory plus Missing.
            if (!inputSourcePath.Contains("|") && inputSourcePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                inputSourcePath = inputSourcePath.TrimEnd(Path.DirectorySeparatorChar);


            string[] inputSourcePaths = inputSourcePath.Split('|');

            //if a folder is given then dont add default directory
            string folderName = Path.GetDirectoryName(inputSourcePaths[0]);


            // There is no existence check on the parent: a missing parent is not an error here,
            // and Directory.Exists in Evaluate then returns false.
            if (String.IsNullOrEmpty(folderName))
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
        /// Same filter setup as the file activity's list, except that SubFolder is forced off and
        /// the filter's GetOnlyFoldersList is called instead of GetFileList.
        /// </summary>
        private List<string> GetOnlyFoldersList(string inputPath, Binders.IfFolderExistsBinder binder)
        {
            List<string> lstFilters = new List<string>();

            try
            {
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
                if (filter.IsOlder)
                    filter.OlderDateTime = Convert.ToDateTime(binder.IfOlderThan.DateTimeExpression);
                filter.IsNewer = binder.HasIfNewerThan;
                if (filter.IsNewer)
                    filter.NewerDateTime = Convert.ToDateTime(binder.IfNewerThan.DateTimeExpression);


                // Set off regardless of any binder setting.
                filter.SubFolder = false;


                // attributes that are used as part of the matching process
                if (!string.IsNullOrEmpty(binder.AttributesBinder.AttributeFilter))
                {
                    filter.Readonly = (int)binder.AttributesBinder.ReadOnly;
                    filter.Archive = (int)binder.AttributesBinder.Archive;
                    filter.System = (int)binder.AttributesBinder.System;
                    filter.Hidden = (int)binder.AttributesBinder.Hidden;
                    filter.Compressed = (int)binder.AttributesBinder.Compression;
                    filter.Encrypted = (int)binder.AttributesBinder.Encryption;
                }

                // get the actual list usin the filter
                lstFilters = configFilter.GetOnlyFoldersList(filter);
            }
            catch (Exception e)
            {
                // Logs the failure with this class and method name, then rethrows the same
                // exception unchanged.
                Debug.WriteLine(string.Format("{0}->{1} : {2}:", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message));
                throw;
            }

            return lstFilters;
        }

    }
}
