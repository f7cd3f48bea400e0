/*
 * Reads a PDF through a reader client and either writes its text into a workflow variable or
 * extracts content to a destination set on the binder, adding an image format for image
 * extraction. When the binder limits the work to selected pages, the page numbers are parsed
 * first, and an ExtractConstruct then carries all settings to the client. Text extraction is
 * called directly, while other kinds go through ThreadExecution.Execute. The session is closed
 * afterwards unless the binder keeps it.
 */
using BelveNex.Plugins.File.Binders.PDFFile;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.File.PDFUtility;
using BelveNex.Plugins.File.Constructs;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Activities.PDFAction;
using System;
using System.Collections.Generic;
using BelveNex.Resources.Plugins.File;

namespace BelveNex.Plugins.File.Runtime.Activities.PDFFile
{
    [ActivityRuntime(Executes = typeof(ExtractActivity))]
    public class ExtractRuntime : PDFRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sessionName = args.SessionName;
            ExtractBinder binder = ((ExtractBinder)args.Binder);

            var extractresultText = string.Empty;
            var page_Number = string.Empty;
            var intergerArray = new List<int>();
            var PDFClient = default(BelveNex.Plugins.File.Core.PDFClient);
            // Only a page-limited run parses RPageNo; with any other PageType the list stays empty
            // and pageInt is never set on the construct.
            if (binder.PageType == PageType.Page)
            {
                page_Number = binder.RPageNo;
                try
                {
                    intergerArray = PageNumber.GetIntArray(page_Number);
                }
                catch (Exception)
                {
                    // A page string that GetIntArray cannot parse is reported to Muffle as
                    // PageNumberNoValid instead of escaping as the raw parse error.
                    Muffle(() =>
                    {
                        throw new ActivityException(PDFError.PageNumberNoValid, R.ErrorPageNoNotValid_f);
                    });
                }

            }
            Progress = 30;

            // Uses the reader variant of the client, which CloseSessionReader below matches.
            PDFClient = GetPDFClientReaderCustom(binder);
            Progress = 40;
            var extractConstruct = new ExtractConstruct();
            extractConstruct.ExtractPDF = binder.ExtractPDF;
            extractConstruct.PageType = binder.PageType;
            if (binder.PageType == PageType.Page)
            {
                extractConstruct.pageInt = intergerArray;
            }

            if (binder.ExtractPDF == ExtractPDF.Text)
            {
                Log(R.ActivityRunningExtractText, PDFClient.Construct.PDF);
                extractConstruct.ResultVariable = binder.RResultVariable;
                var resultvariable = binder.RResultVariable;
                try
                {
                    // Text extraction is called directly rather than through ThreadExecution, and
                    // its string result is written into the variable named by RResultVariable.
                    extractresultText = PDFClient.ExtractString(extractConstruct);
                    UpdateVariable(resultvariable, extractresultText);
                }
                catch (AmAbortException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Muffle(() =>
                    {
                        throw new ActivityException(PDFError.ErrorExtractText, R.ErrorExtractText_f, ex.Message.ToString());
                    });
                }
            }
            Progress = 60;

            // Every mode other than Text lands here; only Image also sets ImageFormate, while all
            // of them write to RPDFDestinationExtract.
            if (!(binder.ExtractPDF == ExtractPDF.Text))
            {
                if (binder.ExtractPDF == ExtractPDF.Image)
                {
                    Log(R.ActivityRunningExtractImage, PDFClient.Construct.PDF);
                    extractConstruct.ImageFormate = binder.ImageFormate;
                }
                extractConstruct.PDFDestinationExtract = binder.RPDFDestinationExtract;
                try
                {
                    ThreadExecution.Execute(() => PDFClient.Extract(extractConstruct), this);                    
                }
                catch (AmAbortException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Muffle(() =>
                    {
                        throw new ActivityException(PDFError.ErrorExtractText, R.ErrorExtractText_f, ex.Message.ToString());
                    });
                }
            }

            // When UseSession is set, the client is left open rather than closed here.
            if (!binder.UseSession)
            {
                CloseSessionReader(PDFClient, binder);
            }
            Progress = 90;
        }
    }
}
