/*
 * Adds one annotation to an existing PDF. The binder's values are copied into an
 * AnnotationConstruct and handed to the PDF client that GetPDFClientExistingFileCustom returns.
 * The client is then closed unless the binder uses a session. Progress moves through 30, 45, 60
 * and 90 as the client is obtained, the action is logged, the annotation is written and the step
 * ends.
 */
using System;
using System.IO;
using BelveNex.Plugins.Common;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Binders.File;
using BelveNex.Plugins.File.Binders.PDFFile;
using BelveNex.Plugins.File.Constructs;
using BelveNex.Plugins.File.Runtime.Activities.File;
using BelveNex.Plugins.File.Utility;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.File;
using BelveNex.Utilities.v11.Filter;
using ActivityException = BelveNex.Plugins.ActivityException;

namespace BelveNex.Plugins.File.Runtime.Activities.PDFFile
{
    /// <summary>
    /// The AddAnnotationRuntime class implements the activity behavior to add an 
    /// Annotation to given PDF file.
    /// </summary>
    [ActivityRuntime(Executes = typeof(BelveNex.Plugins.File.Activities.PDFAction.AddAnnotationActivity))]
    public class AddAnnotationRuntime : PDFRuntime
    {
        /// <summary>
        /// The ExecuteStep method is called by the BelveNex runtime environment to execute the activity.
        /// </summary>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sessionName = args.SessionName;
            var binder = (AddAnnotationBinder)args.Binder;

            // Progress and process status
            Progress = 30;
            var pdfClient = GetPDFClientExistingFileCustom(binder);

            var input = new AnnotationConstruct();
            input.AnnotationType = binder.AnnotationType;
            input.Title = binder.Title;
            input.Content = binder.Content;
            input.PageNo = binder.RPageNo;
            input.Bottom = binder.RBottom;
            input.Left = binder.RLeft;
            
            // A Linear_Line annotation gets only type, title, content, page and the bottom-left
            // position. Every other type also gets width, height, font, size, opacity and
            // foreground colour; for a line these keep whatever AnnotationConstruct starts with.
            if (input.AnnotationType != Common.Annotation.Linear_Line)
            {
                input.Width = binder.RWidth;
                input.Height = binder.RHeight;
                input.Font = binder.Font;
                input.Size = binder.RSize;
                input.Opacity = binder.ROpacity;
                input.ForegroundColor = binder.ColorForeground;
            }

            Progress = 45;
            Log(R.LogAddAnnotationInfo, input.AnnotationType, binder.ExistingPDF);

            Progress = 60;
            try
            {
                // Any exception from the client is reported as BadRHythmKeySession with the
                // original message attached, whatever its cause.
                pdfClient.AddAnnotation(input);
            }
            catch (Exception ex)
            {
                Muffle(() => { throw new ActivityException(PDFError.BadRHythmKeySession, R.ErrorSessionNotValid_f, ex.Message); });
            }

            // When the binder uses a session, the client is left open here; otherwise the
            // existing-file session is closed after the write.
            if (!binder.UseSession)
                CloseSessionExistingFile(pdfClient, binder);

            Progress = 90;
        }
    }
}
