/*
 * Attaches files chosen by a file filter to a PDF that is either opened directly or taken from a
 * named session. The filter turns the binder's file pattern into a list. GetPDFClientCustom from
 * PDFRuntime supplies the client, and AddAttachments receives that list with one description.
 * CloseSession then ends a direct session using the binder's save mode. Errors in filtering and
 * attaching are reported through Muffle as ActivityException, while errors in opening or closing
 * the session are thrown by the base helpers.
 */
using System;
using System.IO;
using System.Collections.Generic;

using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Activities.PDFAction;
using BelveNex.Plugins.File.Binders.PDFFile;
using BelveNex.Plugins.File.Core;
using BelveNex.Plugins.File.Runtime.Properties;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.File;
using BelveNex.Utilities.v10.Filter;


namespace BelveNex.Plugins.File.Runtime.Activities.PDFFile
{
    [ActivityRuntime(Executes = typeof(AddPDFAttachmentsActivity))]
    public class AddAttachmentRuntime : PDFRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sessionName = args.SessionName;
            AddAttachmentBinder binder = (AddAttachmentBinder)args.Binder;
            PDFClient PDFClient = null;

            string file = binder.RFileName;
            string description = (binder.Description);

            //File(s) filter
            List<string> fileList = new List<string>();
            // A filter error goes through Muffle; if it lets the task go on, fileList stays empty
            // and the step still opens the session and calls AddAttachments.
            try
            {
                FilterConstruct fc = new FilterConstruct();
                fc.Source = file;
                FileFilter filter = new FileFilter { StopExecution = false};
                fileList = filter.GetFileList(fc);
            }
            catch (Exception ex)
            {
                Muffle(() => { throw new ActivityException(FileError.ErrorFileSystemFailed, R.ErrorFileSystemFailed_f, ex.Message); });
            }
            
            Progress = 30;
            // GetPDFClientCustom sits outside any try, so a failure to open or find the session
            // propagates out of the step before anything is attached.
            PDFClient = GetPDFClientCustom(binder);
            Progress = 45;

            Log(R.AddAttachemntActivingRunning, file);
            Progress = 60;
            try
            {
                PDFClient.AddAttachments(fileList, description);
            }
            catch (Exception ex)
            {
                Muffle(() => { throw new ActivityException(PDFError.ErrorSessionNotValid, R.ErrorSessionNotValid_f, ex.Message); });
            }
            // A client taken from Action.Sessions is not ended here, so the named session stays
            // open; only a client created in this step is saved and closed.
            if (!binder.UseSession)
            {
                CloseSession(PDFClient, binder);
            }

            Progress = 90;
        }
    }
}
