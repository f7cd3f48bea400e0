/*
 * Deletes attachments from a PDF through PDFClient.DeleteAttachments, which receives the
 * AttachmentType and a file name. The name is read from the binder only in FileName mode;
 * otherwise an empty string is passed. Failures are reported through Muffle as
 * ErrorSessionNotValid, and afterwards a direct session is closed with the binder's save mode.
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
    [ActivityRuntime(Executes = typeof(DeletePDFAttachmentsActivity))]
    public class DeleteAttachmentRuntime : PDFRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sessionName = args.SessionName;
            DeleteAttachmentBinder binder = (DeleteAttachmentBinder)args.Binder;
            PDFClient PDFClient = null;

            string file = string.Empty;

            if (binder.AttachmentType == AttachmentType.FileName)
            {
                file = binder.RFileName;
            }
            Progress = 30;
            PDFClient = GetPDFClientCustom(binder);
            Progress = 45;
            Progress = 60;
            try
            {
                PDFClient.DeleteAttachments(binder.AttachmentType, file);
            }
            catch (Exception ex)
            {
                Muffle(() => { throw new ActivityException(PDFError.ErrorSessionNotValid, R.ErrorSessionNotValid_f, ex.Message); });
            }
            // A named session is not ended here, so its changes stay in the open client held by
            // Action.Sessions.
            if (!binder.UseSession)
            {
                CloseSession(PDFClient, binder);
            }

            Progress = 90;
        }

    }
}
