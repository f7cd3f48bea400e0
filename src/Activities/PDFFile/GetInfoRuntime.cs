/*
 * Reads document information from an existing PDF into a named dataset. The reader path in
 * PDFRuntime either opens the file or takes a named session. GetPDFInfo builds the DataSet, which
 * CreateDataset receives with the name resolved from RDataset, and a direct session is closed with
 * CloseSessionReader.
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
    [ActivityRuntime(Executes = typeof(GetPDFInformationActivity))]
    public class GetInfoRuntime : PDFRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sessionName = args.SessionName;
            GetInfoBinder binder = (GetInfoBinder)args.Binder;
            PDFClient PDFClient = null;

            string ds = binder.RDataset;

            // These fourteen column names are overwritten once GetPDFInfo returns its own DataSet;
            // they remain in this local only if that call throws, and in that case CreateDataset
            // is skipped.
            DataSet dataset = new DataSet(new string[] {
                "File",
                "Title",
                "Author",
                "Subject",
                "Keywords",
                "CreationDate",
                "ModificationDate",
                "Application",
                "NumberOfPages",
                "Producer",
                "PdfVersion",
                "IsValidPDF",
                "IsEncrypted",
                "IsSign" });

            Progress = 30;
            PDFClient = GetPDFClientReaderCustom(binder);
            Progress = 45;

            Log(R.GetPDFActivingRunning, PDFClient.Construct.PDF);
            Progress = 60;
            try
            {
                dataset = PDFClient.GetPDFInfo();
                CreateDataset(ds, dataset);
            }
            catch (Exception ex)
            {
                Muffle(() => { throw new ActivityException(PDFError.ErrorSessionNotValid, R.ErrorSessionNotValid_f, ex.Message); });
            }
            // Reader sessions end in PDFSave mode whatever the binder holds, and named sessions
            // are not ended here.
            if (!binder.UseSession)
            {
                CloseSessionReader(PDFClient, binder);
            }

            Progress = 90;
        }
    }
}
