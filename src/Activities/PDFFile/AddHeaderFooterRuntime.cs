/*
 * Adds a text or image header/footer to a PDF. A HeaderFooterContruct gets the common fields
 * first, then only the fields for the selected HeaderFooterType: font, size, colours, margin and
 * alignment for Text, or image path, size, bottom margin and alignment for Image. The construct
 * goes to the client's AddHeaderFooter inside ThreadExecution.Execute. Afterwards a direct session
 * is closed with the binder's save mode, while a named session is left open.
 */
using System;
using System.IO;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Activities.PDFAction;
using BelveNex.Plugins.File.Binders.PDFFile;
using BelveNex.Plugins.File.Constructs;
using BelveNex.Plugins.File.Core;
using BelveNex.Plugins.File.Runtime.Properties;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.File;
using BelveNex.Resources.Plugins.Utilities;
using BelveNex.Utilities.v10.Filter;

namespace BelveNex.Plugins.File.Runtime.Activities.PDFFile
{
    [ActivityRuntime(Executes = typeof(AddHeaderFooterActivity))]
    public class AddHeaderFooterRuntime : PDFRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sessionName = args.SessionName;
            AddHeaderFooterBinder binder = (AddHeaderFooterBinder)args.Binder;
            
            HeaderFooterContruct hfConstruct = new HeaderFooterContruct();
            PDFClient PDFClient = null;

            Progress = 30;
            // The client is obtained before the construct is filled because both logging branches
            // read PDFClient.Construct.PDF.
            PDFClient = GetPDFClientCustom(binder);

            hfConstruct.HeaderFooter = binder.HeaderFooter;
            hfConstruct.HFType = binder.HeaderFooterType;
            // Add HeaderFooter text
            if (binder.HeaderFooterType == HeaderFooterType.Text)
            {
                hfConstruct.HeaderText = binder.RHeaderText;

                Log(R.ActivityAddHeaderFooter, PDFClient.Construct.PDF, hfConstruct.HeaderText);
                
                hfConstruct.Font = binder.Font;
                hfConstruct.Size = binder.RSize;
                hfConstruct.ColorBackground = binder.ColorBackground;
                hfConstruct.ColorForground = binder.ColorForground;
                hfConstruct.CenterMargin = binder.RCenterMargin;
                hfConstruct.HorizontalAlignment = binder.HorizontalAlignment;
            }
            // Add HeaderFooter image
            if (binder.HeaderFooterType == HeaderFooterType.Image)
            {
                hfConstruct.ImageFile = binder.RImageFile;

                Log(R.ActivityAddHeaderFooterImage, PDFClient.Construct.PDF);

                // A missing image file is reported through Muffle before the size and margin
                // values are copied.
                if (!System.IO.File.Exists(hfConstruct.ImageFile))
                {
                    Muffle(() => { throw new ActivityException(FileError.ErrorFileNotExist, R.ErrorFileNotExist_f, hfConstruct.ImageFile); });
                }

                hfConstruct.Width = binder.RWidth;
                hfConstruct.Height = binder.RHeight;
                hfConstruct.BottomMargin = binder.RBottomMargin;
                hfConstruct.HorizontalAlignment = binder.HorizontalAlignment;
            }
            
            Progress = 60;

            try
            {
                ThreadExecution.Execute(() =>
                {
                    PDFClient.AddHeaderFooter(hfConstruct);
                }, this);

            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Muffle(() => { throw new ActivityException(PDFError.ErrorAddHeaderFooterText, R.ErrorAddHeaderFooterText_f, ex.Message); });
            }

            // Closing happens only after AddHeaderFooter has run, and only for a client created in
            // this step.
            if (!binder.UseSession)
            {
                CloseSession(PDFClient, binder);
            }

            Progress = 90;
        }
    }
}
