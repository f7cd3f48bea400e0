/*
 * Deletes pages from a PDF, taking the page numbers from the binder's RPageNo text.
 * GetPDFClientCustom supplies the client, and DeltePages runs on a worker thread through
 * ThreadExecution. If the binder does not use a session, the client is closed afterwards.
 */
using System;
using System.Collections.Generic;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.File.Constructs;
using BelveNex.Plugins.File.Core;
using BelveNex.Plugins.File.PDFUtility;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Activities.PDFAction;
using BelveNex.Plugins.File.Binders.PDFFile;
using R = BelveNex.Resources.Plugins.File.R;

namespace BelveNex.Plugins.File.Runtime.Activities.PDFFile
{
    /// <summary>
    /// Represents a delete activity
    /// </summary>
    [ActivityRuntime(Executes = typeof(DeleteActivity))]
    public class DeleteRuntime : PDFRuntime
    {
        protected override void ExecuteStep(Plugins.Runtime.ExecuteArgs args)
        {
            string sessionName = args.SessionName;
            
            DeleteBinder deleteBinder = (DeleteBinder)args.Binder;

            String pageInt = deleteBinder.RPageNo;

            // This starts as an empty list and is replaced by the parsed page numbers.
            List<int> pagenos = new List<int>();
            BelveNex.Plugins.File.Core.PDFClient PDFClient = null;

            try
            {
                // Any exception while parsing the page text is turned into a page-number error
                // rather than passed on as raised.
                pagenos = PageNumber.GetIntArray(pageInt);                    
            }
            catch (Exception)
            {
                this.Muffle(delegate()
                {
                    throw new ActivityException(PDFError.ErrorPageNoNotValid, R.ErrorPageNoNotValid_f);
                });
                
            }

            this.Progress = 30;
            PDFClient = this.GetPDFClientCustom(deleteBinder);
            this.Log(R.ActivityRunningDeleting, PDFClient.Construct.PDF);

            this.Progress = 60;
            try
            {
                ThreadExecution.Execute(delegate()
                {
                    // The lambda captures pagenos and PDFClient, so the worker thread sees the
                    // values set above.
                    PDFClient.DeltePages(pagenos);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // A deletion failure throws straight out of the method, so the CloseSession call
                // below is skipped in that case.
                throw new ActivityException(PDFError.ErrorPageDelete, R.ErrorPageDelete_f, ex.Message);
            }
            // Without UseSession, the client serves only this activity, so it is closed once
            // deletion succeeds.
            if (!deleteBinder.UseSession)
            {
                this.CloseSession(PDFClient,deleteBinder);
            }
            this.Progress = 90;
        }
    }

}
