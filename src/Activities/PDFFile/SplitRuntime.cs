/*
 * Splits the client's PDF into files in RPDFDestinationSplitFolder according to SplitType. It uses
 * a reader client and runs the split through ThreadExecution.Execute, then closes the reader
 * unless the session is kept.
 */
using BelveNex.Plugins.File.Binders.PDFFile;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.File.Constructs;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Activities.PDFAction;
using System;
using BelveNex.Resources.Plugins.File;

namespace BelveNex.Plugins.File.Runtime.Activities.PDFFile
{
    [ActivityRuntime(Executes = typeof(SplitActivity))]
    public class SplitRuntime : PDFRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sessionName = args.SessionName;
            SplitBinder binder = ((SplitBinder)args.Binder);

            var splitConstruct = new SplitContruct();
            splitConstruct.Destination = binder.RPDFDestinationSplitFolder;
            splitConstruct.SplitType = binder.SplitType;
            var PDFClient = default(BelveNex.Plugins.File.Core.PDFClient);

            // RPage is read only in EveryXPage mode; other split types leave Page unset.
            if (binder.SplitType == SplitType.EveryXPage)
            {
                splitConstruct.Page = binder.RPage;
            }

            Progress = 30;

            // The client is opened after the construct is built but before logging, because the
            // log line names the client's PDF.
            PDFClient = GetPDFClientReaderCustom(binder);

            Log(R.ActivityRunningSplitPDF, PDFClient.Construct.PDF);
            Progress = 60;

            try
            {
                ThreadExecution.Execute(() => PDFClient.Split(splitConstruct), this);                
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ActivityException(PDFError.ErrorSplit, R.ErrorSplit_f, ex.Message);
            }

            if (!binder.UseSession)
            {
                // The reader variant is closed to match GetPDFClientReaderCustom, unless
                // UseSession keeps it open.
                CloseSessionReader(PDFClient, binder);
            }
            Progress = 90;
        }
    }
}
