/*
 * Creates a folder for the create-folder activity. A name with no directory separator is resolved
 * against the process's current directory, and a folder that already exists is only logged.
 * Progress moves 30, then 60 only when a folder is created, then 90. Abort and BelveNex exceptions
 * propagate; any other failure becomes an ActivityException carrying the system message.
 */
using System;
using System.IO;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Binders.File;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.File;

namespace BelveNex.Plugins.File.Runtime.Activities.File
{
    [ActivityRuntime(Executes = typeof(BelveNex.Plugins.File.Activities.File.CreateFolderActivity))]
    public class CreateFolderRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var parameters = args.Parameters;
            var binder = args.Binder as CreateFolderBinder;

            var folder = binder.RFolder;

            Progress = 30;
            // Only the platform's main separator is checked: "logs" becomes Path.Combine(current
            // directory, "logs"), while "C:\data\logs" is used unchanged.
            if (folder.Contains(Path.DirectorySeparatorChar.ToString()))
            {
                Log(R.ActivityRunningCreateFolder, folder);
            }
            else
            {
                folder = Path.Combine(Environment.CurrentDirectory, folder);
                Log(R.ActivityRunningCreateFolder, folder);
            }
            try
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                    Progress = 60;
                }
                else
                {
                    Log(R.ActivityRunningCreateFolderAlreadyExist, folder);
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
                // Wraps any other failure, such as an access or path error, keeping its message.
                throw new ActivityException(FileError.ErrorSystemFail, R.ErrorFileSystemFailed_f, ex.Message);
            }
            Progress = 90;
        }
    }
}
