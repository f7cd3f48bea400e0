/*
 * Extracts attachments from a PDF into a destination by passing the destination, the
 * AttachmentType and a file name to PDFClient.ExtractAttachments. The client comes from
 * GetPDFClientCustom, the same session path the editing activities use, so a direct session is
 * closed with the binder's chosen save mode. Errors from extraction are reported through Muffle as
 * ErrorSessionNotValid.
 */
using System;

using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Activities.PDFAction;
using BelveNex.Plugins.File.Binders.PDFFile;
using BelveNex.Plugins.File.Core;
using BelveNex.Plugins.File.Runtime.Properties;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.File;

namespace BelveNex.Plugins.File.Runtime.Activities.PDFFile
{
    [ActivityRuntime(Executes = typeof(ExtractPDFAttachmentsActivity))]
    public class ExtractAttachmentRuntime : PDFRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sessionName = args.SessionName;
            ExtractAttachmentBinder binder = (ExtractAttachmentBinder)args.Binder;
            PDFClient PDFClient = null;

            string destination = binder.RDestination;
            // The file name is passed whatever the AttachmentType; in FileName mode it is the
            // resolved name.
            string file = binder.FileName;
            if(binder.AttachmentType == AttachmentType.FileName){
                file = binder.RFileName;
            }
            Progress = 30;
            PDFClient = GetPDFClientCustom(binder);
            Progress = 45;

            // The log line names the destination, not the source PDF.
            Log(R.ExtractAttachemntActivingRunning, destination);
            Progress = 60;
            try
            {                
                PDFClient.ExtractAttachments(destination, binder.AttachmentType, file);
            }
            catch (Exception ex)
            {
                Muffle(() => { throw new ActivityException(PDFError.ErrorSessionNotValid, R.ErrorSessionNotValid_f, ex.Message); });
            }
            // Only a client created here is ended; a named session stays open for later steps that
            // use the same name.
            if (!binder.UseSession)
            {
                CloseSession(PDFClient, binder);
            }

            Progress = 90;
        }
    }    
    
}
