/*
 * Reads the annotations of a PDF into a dataset. A ListAnnotationsConstruct carries the page type
 * and, in PageNumber mode, the parsed page indices. It is passed to the reader client from
 * GetPDFClientReaderCustom. GetAnnotationsInfo's result is passed to CreateDataset under the
 * binder's dataset name. The reader session is closed at the end unless the binder uses a session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Binders.PDFFile;
using BelveNex.Plugins.File.Constructs;
using BelveNex.Plugins.File.Runtime.Activities.File;
using BelveNex.Plugins.File.Utility;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Resources.Plugins.File;
using BelveNex.Utilities.v11.Filter;
using ActivityException = BelveNex.Plugins.ActivityException;

namespace BelveNex.Plugins.File.Runtime.Activities.PDFFile
{
    /// <summary>
    /// The ListAnnotationsRuntime class implements the activity behavior to list the
    /// Annotations from a given PDF file.
    /// </summary>
    [ActivityRuntime(Executes = typeof(BelveNex.Plugins.File.Activities.PDFAction.ListAnnotationsActivity))]
    public class ListAnnotationsRuntime : PDFRuntime
    {
        /// <summary>
        /// The ExecuteStep method is called by the BelveNex runtime environment to execute the activity.
        /// </summary>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (ListAnnotationsBinder)args.Binder;
            var listAnnotationsConstruct = new ListAnnotationsConstruct()
            {
                PageType = binder.PageType,
            };
            List<int> indicesList = new List<int>();

            // Progress and process status
            Progress = 30;
            if (binder.PageType == PageType.PageNumber)
            {
                try
                {
                    // The page text is parsed by PageNumber.GetIntArray, and any parse failure is
                    // reported as ErrorPageNoNotValid.
                    indicesList = BelveNex.Plugins.File.Utility.PageNumber.GetIntArray(binder.PageNo);
                }
                catch (Exception)
                {
                    Muffle(() => { throw new ActivityException(FileError.ErrorPageNoNotValid, R.ErrorPageNoNotValid_f); });
                }
                // PageNumbers is assigned only in PageNumber mode, so other page types leave the
                // construct's own value for it.
                listAnnotationsConstruct.PageNumbers = indicesList;
            }

            Progress = 45;
            // This step opens a reader client rather than an existing-file client, and closes it
            // with the matching CloseSessionReader.
            var pdfClient = GetPDFClientReaderCustom(binder);
            Log(R.ListPDFAnnotationsActivityRunning, pdfClient.Construct.PDF);

            Progress = 60;
            try
            {
                // Reading and dataset creation share one try. A failure in either is reported as
                // BadRHythmKeySession with its message.
                var result = pdfClient.GetAnnotationsInfo(listAnnotationsConstruct);
                CreateDataset(binder.Dataset, result);
            }
            catch (Exception ex)
            {
                Muffle(() => { throw new ActivityException(PDFError.BadRHythmKeySession, R.ErrorSessionNotValid_f, ex.Message); });
            }

            if (!binder.UseSession)
                CloseSessionReader(pdfClient, binder);

            Progress = 90;
        }
    }
}
