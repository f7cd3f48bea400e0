/*
 * Removes signatures from a PDF through PDFClient.RemoveSignature and passes a signature name only
 * in SingleSignature mode. A direct session is then closed with the binder's save mode, while a
 * named session is left open.
 */
using System;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Activities.PDFAction;
using BelveNex.Plugins.File.Binders.PDFFile;
using BelveNex.Plugins.File.Constructs;
using BelveNex.Plugins.File.Core;
using BelveNex.Plugins.File.Runtime.Properties;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.File;

namespace BelveNex.Plugins.File.Runtime.Activities.PDFFile
{
    [ActivityRuntime(Executes = typeof(ClearSignatureActivity))]
    public class ClearSignatureRuntime : PDFRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sessionName = args.SessionName;
            ClearSignatureBinder binder = (ClearSignatureBinder)args.Binder;
            
            PDFClient PDFClient = null;

            // In any mode other than SingleSignature the name stays empty, and that empty string
            // is what RemoveSignature receives.
            string signatureName = string.Empty;
            if (binder.RemoveSignature == RemoveSignature.SingleSignature)
            {
                signatureName = binder.RSignName;
            }
            Progress = 30;
            Log(R.ActivityRunningRemovingSignature);
            PDFClient = GetPDFClientCustom(binder);
            Progress = 60;
            try
            {
                ThreadExecution.Execute(() =>
                {
                    PDFClient.RemoveSignature(signatureName);
                }, this);  
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Muffle(() => { throw new ActivityException(PDFError.ErrorClearPDF, R.ErrorClearPDF_f, ex.Message); });
            }

            // Closing happens only after removal, and only for a client created in this step.
            if (!binder.UseSession)
            {
                CloseSession(PDFClient, binder);
            }

            Progress = 90;
        }
    }
}
