/*
 * Ends a PDF session opened by CreateSessionRuntime. The PDFClient is looked up in Action.Sessions
 * under args.SessionName, and EndSession is called with closing options built from the binder. On
 * success the session name is removed from Action.Sessions.
 */
using System;
using System.Collections.Generic;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.File.Activities.PDFAction;
using R = BelveNex.Resources.Plugins.File.R;
using BelveNex.Plugins.File.Binders.PDFFile;
using BelveNex.Plugins.File.Core;
using BelveNex.Plugins.File.Constructs;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File;


namespace BelveNex.Plugins.File.Runtime.Activities.PDFFile
{
    /// <summary>
    /// Represents a EndSessionActivity
    /// </summary>
    [ActivityRuntime(Executes = typeof(EndSessionActivity))]
    public class EndSessionRuntime : Plugins.Runtime.ActivityRuntime
    {
        protected override void ExecuteStep(Plugins.Runtime.ExecuteArgs args)
        {
            string sessionName = args.SessionName;

            this.Log(R.ActivityRunningEndSession,sessionName);
            this.Progress = 30;

            BelveNex.Plugins.File.Core.PDFClient PDFClient = null;
            EndSessionBinder endSessionBinder = (EndSessionBinder)args.Binder;

            PDFClosingContruct pDFClosingContruct = new PDFClosingContruct();
            pDFClosingContruct.PDFEndSessionSave = endSessionBinder.PDFEndSessionSave;
            // A destination path is set only for SaveAs and SaveCopy. Any other save option leaves
            // PDF unset.
            if (endSessionBinder.PDFEndSessionSave == PDFEndSessionSave.SaveAs || endSessionBinder.PDFEndSessionSave == PDFEndSessionSave.SaveCopy)
            {
                pDFClosingContruct.PDF = endSessionBinder.RPDFDestination;
            }

            this.Progress = 60;
            try
            {
                // If the entry is not a PDFClient, the as cast gives null. The null dereference on
                // the worker thread is then rethrown by Execute and reported as a session error
                // below.
                PDFClient = Action.Sessions[sessionName] as BelveNex.Plugins.File.Core.PDFClient;
                ThreadExecution.Execute(delegate()
                {
                    PDFClient.EndSession(pDFClosingContruct);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ActivityException(PDFError.ErrorSessionNotValid, R.ErrorSessionNotValid_f, ex.Message);
            }


            // The entry is removed only after EndSession succeeds. On failure the throw above
            // leaves the session still registered.
            Action.Sessions.Remove(sessionName);
            this.Progress = 90;
            
        }
    }
}
