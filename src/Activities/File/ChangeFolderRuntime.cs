/*
 * Sets the process-wide current directory to the folder resolved from the binder, logging the old
 * and new folders first. A missing folder raises CouldNotLocateFolder. The catch for
 * BelveNexException rethrows those unchanged. Any other exception from the directory calls is
 * wrapped as FileSystemFailed with its message.
 */
using System;
using System.IO;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Activities.File;
using BelveNex.Plugins.File.Binders.File;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.File;

namespace BelveNex.Plugins.File.Runtime.Activities.File
{
    [ActivityRuntime(Executes = typeof(ChangeFolderActivity))]
    public class ChangeFolderRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var _ = args.Parameters;
            var changeFolderBinder = args.Binder as ChangeFolderBinder;
            var folderPath = changeFolderBinder.RFolder;
            Log(R.ActivityRunningCurrentFolder,Environment.CurrentDirectory);
            Log(R.ActivityRunningSetCurrentFolder, folderPath);
            Progress = 30;

            try
            {
                if (Directory.Exists(folderPath))
                {
                    // Relative paths resolved later in the same process use this folder.
                    Directory.SetCurrentDirectory(folderPath);
                    Progress = 60;
                }
                else
                    throw new ActivityException(FileError.CouldNotLocateFolder, string.Format(R.ErrorCouldNotLocateFolder_f, folderPath));
            }
            catch (BelveNexException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ActivityException(FileError.FileSystemFailed, string.Format(R.ErrorFileSystemFailed_f, e.Message));
            }
            
            Progress = 90;
        }
    }
}
