/*
 * Removes annotations from an existing PDF. Two lists are built from the binder first: titles when
 * removal is ByTitle, and page indices when the page type is PageNumber. Both lists and the
 * annotation type then go to the client's DeleteAnnotations. A list whose filter is not selected
 * is passed empty. The client is closed afterwards unless the binder uses a session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveNex.Plugins.Common;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Binders.PDFFile;
using BelveNex.Plugins.File.Constructs;
using BelveNex.Plugins.File.Runtime.Activities.File;
using BelveNex.Plugins.File.Utility;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Resources.Plugins.File;
using BelveNex.Plugins.Resources;
using BelveNex.Utilities.v11.Filter;
using ActivityException = BelveNex.Plugins.ActivityException;

namespace BelveNex.Plugins.File.Runtime.Activities.PDFFile
{
    /// <summary>
    /// The DeleteAnnotationRuntime class implements the activity behavior to 
    /// Delete Annotation from a given PDF file.
    /// </summary>
    [ActivityRuntime(Executes = typeof(BelveNex.Plugins.File.Activities.PDFAction.DeletePDFAnnotationsActivity))]
    public class DeleteAnnotationRuntime : PDFRuntime
    {
        /// <summary>
        /// The ExecuteStep method is called by the BelveNex runtime environment to execute the activity.
        /// </summary>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sessionName = args.SessionName;
            var binder = (DeleteAnnotationBinder)args.Binder;
            List<string> titlesList = new List<string>();
            List<int> indicesList = new List<int>();

            if (binder.RemoveAnnotationType == RemoveAnnotations.ByTitle)
            {
                // Titles are split on commas only, with no trimming. "Note,Draft" gives ["Note",
                // "Draft"], while "Note, Draft" keeps a leading space in " Draft".
                titlesList = new List<string>(binder.RAnnotationTitle.Split(new char[] { ','}));
            }

            if (binder.PageType == PageType.PageNumber)
            {
                var value = binder.RPageNo;
                try
                {
                    // Parsing the page text is left to PageNumber.GetIntArray. Any exception it
                    // throws is reported as ErrorPageNoNotValid, without its own message.
                    indicesList = Utility.PageNumber.GetIntArray(value);
                }
                catch (Exception)
                {
                    Muffle(() => { throw new ActivityException(FileError.ErrorPageNoNotValid, R.ErrorPageNoNotValid_f); });
                }
            }
            // Progress and process status
            Progress = 30;
            var pdfClient = GetPDFClientExistingFileCustom(binder);

            Progress = 45;
            Progress = 60;
            try
            {
                // All errors from the client, including a failed delete, are reported as
                // BadRHythmKeySession carrying the original message.
                pdfClient.DeleteAnnotations(binder.AnnotationType, titlesList, indicesList);
            }
            catch (Exception ex)
            {
                Muffle(() => { throw new ActivityException(PDFError.BadRHythmKeySession, R.ErrorSessionNotValid_f, ex.Message); });
            }

            // With a session in use, the client stays open for later steps; otherwise it is closed
            // here.
            if (!binder.UseSession)
                CloseSessionExistingFile(pdfClient, binder);

            Progress = 90;
        }
    }
}
