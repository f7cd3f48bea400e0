/*
 * Searches a PDF for text or a regular expression and stores the matches as a dataset under the
 * name in RDataset. The reader client receives the search string, the regex flag, a page list
 * parsed from RPageNo for page-limited runs, and an exact flag that is true only when PageType is
 * All. Afterwards the reader is closed unless the session is kept.
 */
using BelveNex.Plugins.File.Binders.PDFFile;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.File.PDFUtility;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Activities.PDFAction;
using BelveNex.Plugins.Types;
using System;
using System.Collections.Generic;
using BelveNex.Resources.Plugins.File;

namespace BelveNex.Plugins.File.Runtime.Activities.PDFFile
{
    [ActivityRuntime(Executes = typeof(SearchTextActivity))]
    public class SearchTextRuntime : PDFRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sessionName = args.SessionName;
            SearchTextBinder binder = ((SearchTextBinder)args.Binder);
            var searchtext = binder.RSearchText;
            var dataset = binder.RDataset;
            var page_Number = string.Empty;
            var regularexpression = binder.RegularExpression;

            var exact = false;
            var intergerArray = new List<int>();

            // This ten-column table is replaced by the one SearchText returns, so the stored
            // dataset's columns come from the client's result.
            var DataSet = new DataSet(new string[] { "Text", "Page", "XIndent", "YIndent", "FontName", "FontIsAccessible", "FontIsEmbedded", "FontIsSubset", "FontSize", "ForegroundColor" });
            var PDFClient = default(BelveNex.Plugins.File.Core.PDFClient);
            if (binder.PageType == PageType.Page)
            {
                page_Number = binder.RPageNo;
                try
                {
                    intergerArray = PageNumber.GetIntArray(page_Number);
                }
                catch (Exception)
                {
                    Muffle(() =>
                    {
                        throw new ActivityException(PDFError.PageNumberNoValid, R.ErrorPageNoNotValid_f);
                    });
                }

                exact = false;

            }
            Progress = 30;

            PDFClient = GetPDFClientReaderCustom(binder);

            Log(R.ActivityRunningSearchText, searchtext, PDFClient.Construct.PDF);

            // For example, PageType.All gives an empty page list and exact true, while
            // PageType.Page gives the parsed list and exact false.
            if (binder.PageType == PageType.All)
            {
                exact = true;
            }
            Progress = 60;
            try
            {
                DataSet = PDFClient.SearchText(searchtext, regularexpression, intergerArray, exact);
                // The dataset is created only after the search returns, so a failed search creates
                // no dataset in this activity.
                this.CreateDataset(dataset, DataSet);
            }
            catch (Exception ex)
            {
                Muffle(() =>
                {
                    throw new ActivityException(PDFError.ErrorSearchText, R.ErrorSearchText_f, ex.Message.ToString());
                });
            }

            if (!binder.UseSession)
            {
                // The reader variant is closed to match GetPDFClientReaderCustom above.
                CloseSessionReader(PDFClient, binder);
            }
            Progress = 90;
        }
    }
}
