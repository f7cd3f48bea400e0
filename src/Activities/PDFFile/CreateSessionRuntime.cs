/*
 * Opens a named PDF session and stores its client for later activities. A PDFConfigContruct is
 * built from the binder according to the session type, with the path checked on disk. A PDFClient
 * is made from it, and CreateSession runs on a worker thread through ThreadExecution. The client
 * is then added to Action.Sessions under args.SessionName. EndSessionRuntime finds it there under
 * the same name and removes it.
 */
using System;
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
    /// Represents a Create session
    /// </summary> 
    [ActivityRuntime(Executes = typeof(CreateSessionActivity))] 
    public class CreateSessionRuntime : BelveNex.Plugins.Runtime.ActivityRuntime 
    {
        protected override void ExecuteStep(Plugins.Runtime.ExecuteArgs args)
        {
            string sessionName = args.SessionName;

            this.Log(R.ActivityRunningCreateSession, sessionName);
            this.Progress = 30;

            CreateSessionBinder createSessionBinder = (CreateSessionBinder)args.Binder;
            BelveNex.Plugins.File.Core.PDFClient PDFClient = null;
            PDFConfigContruct pDFConfigContruct = new PDFConfigContruct();
            pDFConfigContruct.PDFSessionType = createSessionBinder.PDFSessionType;
             // An Existing session needs the file to be present already, and only this branch
             // copies the password.
             if (createSessionBinder.PDFSessionType== PDFSessionType.Existing)
            {
                pDFConfigContruct.PDF = createSessionBinder.RExistingPDF;
                if (!System.IO.File.Exists(pDFConfigContruct.PDF))
                {
                    this.Muffle(delegate()
                    {
                        throw new ActivityException(FileError.FileNotExist, R.ErrorFileNotExist_f, pDFConfigContruct.PDF);
                    });
                }
                pDFConfigContruct.Password = createSessionBinder.Password;
            }

            // This is a separate if rather than an else, so a session type that is neither
            // Existing nor New leaves PDF and Password unset.
            if (createSessionBinder.PDFSessionType == PDFSessionType.New)
            {
                bool Existfileflag = createSessionBinder.PDFExist;
                pDFConfigContruct.PDF = createSessionBinder.RNewPDF;
                if (System.IO.File.Exists(pDFConfigContruct.PDF))
                {
                    // An existing file at the target path is reported as an error only when the
                    // binder's PDFExist flag is false. When the flag is true, the existing path is
                    // used as is.
                    if (Existfileflag == false)
                    {
                        this.Muffle(delegate()
                        {
                            throw new ActivityException(FileError.FileAlreadyExist, R.FileExist_f, pDFConfigContruct.PDF);
                        });
                    }
                }
                
            }

            // Progress jumps to 60 here. While CreateSession runs, ThreadExecution raises it by 1
            // every 100 ms, stopping at 80.
            this.Progress = 60;

            try
            {
                 PDFClient = new BelveNex.Plugins.File.Core.PDFClient(pDFConfigContruct);
                // Execute rethrows any exception from the worker thread on this thread, so the
                // catch blocks below handle CreateSession failures.
                ThreadExecution.Execute(delegate()
                {
                    PDFClient.CreateSession();
                }, this);
            }
            catch (AmAbortException)
            {
                // An abort is rethrown unchanged so that the general catch does not wrap it as a
                // session error.
                throw;
            }
            catch (Exception ex)
            {
                this.Muffle(delegate()
                {
                    throw new ActivityException(PDFError.ErrorSessionNotValid, R.ErrorSessionNotValid_f,ex.Message);
                });
               
            }
            Action.Sessions.Add(sessionName,PDFClient);
            this.Progress = 90;
        }

    }


}
