/*
 * Merges the file named by RMergePDF with the client's PDF, passing MergePassword, after checking
 * that the file exists. The merge runs through ThreadExecution.Execute. Aborts propagate unchanged
 * and other failures become ErrorMerge. The client is closed afterwards unless UseSession is set.
 */
using BelveNex.Plugins.File.Binders.PDFFile;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.File.PDFUtility;
using System.IO;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Activities.PDFAction;
using BelveNex.Resources.Plugins.File;
using System;

namespace BelveNex.Plugins.File.Runtime.Activities.PDFFile
{
    [ActivityRuntime(Executes = typeof(MergeActivity))]
    public class MergeRuntime : PDFRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sessionName = args.SessionName;
            MergeBinder binder = ((MergeBinder)args.Binder);
            var merge = binder.RMergePDF;
            var PDFClient = default(BelveNex.Plugins.File.Core.PDFClient);

            // The existence check comes before opening the client, so a wrong path is reported via
            // Muffle before any PDF work starts.
            if (!System.IO.File.Exists(merge))
            {
                Muffle(() =>
                {
                    throw new ActivityException(FileError.FileNotExist, R.ErrorFileNotExist_f, merge);
                });
            }

            Progress = 30;

            PDFClient = GetPDFClientCustom(binder);

            Log(R.ActivityRunningMerging, merge, PDFClient.Construct.PDF);
            Progress = 60;

            try
            {
                ThreadExecution.Execute(() => PDFClient.Merge(merge, binder.MergePassword), this);                
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // The inner exception's message is carried into the thrown ActivityException.
                throw new ActivityException(PDFError.ErrorMerge, R.ErrorPageMerge_f, ex.Message);
            }

            if (!binder.UseSession)
            {
                // This is skipped when UseSession is set, leaving the non-reader client open.
                CloseSession(PDFClient, binder);
            }
            Progress = 90;
        }
    }
}
