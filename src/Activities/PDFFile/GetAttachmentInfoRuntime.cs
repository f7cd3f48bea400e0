/*
 * Reads attachment details from a PDF into a named dataset. The client is opened through the
 * reader path, which always treats the file as an existing PDF. The DataSet returned by
 * GetAttachmentsInfo is passed to CreateDataset together with the name from RDataset. A direct
 * reader session is closed with CloseSessionReader, which always uses PDFSave.
 */
using System;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Activities.PDFAction;
using BelveNex.Plugins.File.Binders.PDFFile;
using BelveNex.Plugins.File.Core;
using BelveNex.Plugins.File.Runtime.Properties;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.File;
using BelveNex.Plugins.Types;


namespace BelveNex.Plugins.File.Runtime.Activities.PDFFile
{
    [ActivityRuntime(Executes = typeof(GetAttachmentInformationActivity))]
    public class GetAttachmentInfoRuntime : PDFRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sessionName = args.SessionName;
            GetAttachmentInfoBinder binder = (GetAttachmentInfoBinder)args.Binder;
            PDFClient PDFClient = null;

            string ds = binder.RDataset;

            // This two-column DataSet is replaced by the one GetAttachmentsInfo returns; if that
            // call throws, CreateDataset is never reached.
            DataSet dataset = new DataSet(new string[] {
                "File", 
                "Description" });
            
            Progress = 30;
            PDFClient = GetPDFClientReaderCustom(binder);
            Progress = 45;

            Log(R.GetPDFExtractActivingRunning, PDFClient.Construct.PDF);
            Progress = 60;
            try
            {
                dataset = PDFClient.GetAttachmentsInfo();                
                CreateDataset(ds, dataset);
            }
            catch (Exception ex)
            {
                Muffle(() => { throw new ActivityException(PDFError.ErrorSessionNotValid, R.ErrorSessionNotValid_f, ex.Message); });
            }
            if (!binder.UseSession)
            {
                CloseSessionReader(PDFClient, binder);
            }

            Progress = 90;
        }
    }
}
