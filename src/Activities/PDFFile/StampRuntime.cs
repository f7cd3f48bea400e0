/*
 * Stamps text, an image or a page of another PDF onto the client's PDF. A page list is parsed
 * first for page-limited runs, then the client is opened. The branch matching StampType fills a
 * StampContruct with its own content fields, plus the position, rotation, background flag and page
 * selection that all three branches share. Image and page stamps check that their file exists
 * before stamping. The stamp runs through ThreadExecution.Execute, failures go to Muffle, and the
 * client is closed unless the session is kept.
 */
using BelveNex.Plugins.File.Binders.PDFFile;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.File.PDFUtility;
using System.IO;
using BelveNex.Plugins.File.Constructs;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Activities.PDFAction;
using System;
using System.Collections.Generic;
using BelveNex.Resources.Plugins.File;

namespace BelveNex.Plugins.File.Runtime.Activities.PDFFile
{
    [ActivityRuntime(Executes = typeof(StampActivity))]
    public class StampRuntime : PDFRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sessionName = args.SessionName;
            StampBinder binder = ((StampBinder)args.Binder);
            var stampConstruct = new StampContruct();
            var PDFClient = default(BelveNex.Plugins.File.Core.PDFClient);
            var intergerArray = new List<int>();

            // The page string is parsed before the client opens, so a bad one is reported to
            // Muffle before any PDF is touched; for other page types the empty list is still
            // assigned to pageInt below.
            if (binder.PageType == PageType.Page)
            {
                var Page_Number = binder.RPageNo;
                try
                {
                    intergerArray = PageNumber.GetIntArray(Page_Number);

                }
                catch (Exception)
                {
                    Muffle(() =>
                    {
                        throw new ActivityException(PDFError.PageNumberNoValid, R.ErrorPageNoNotValid_f);
                    });
                }
            }

            Progress = 30;

            PDFClient = GetPDFClientCustom(binder);
            Progress = 60;

            // The three branches are independent ifs on StampType, so a value matching none of
            // them leaves the construct at its defaults.
            if (binder.StampType == StampType.Text)
            {
                stampConstruct.StampType = StampType.Text;
                stampConstruct.StampText = binder.RStampText;
                Log(R.ActivityRunningStampingTextString, binder.RStampText, PDFClient.Construct.PDF);

                // Only text stamps carry font, size and both colours; Height and Width stay unset
                // in this branch.
                stampConstruct.Font = binder.Font;
                stampConstruct.Size = binder.RSize;
                stampConstruct.ColorBackground = binder.ColorBackground;
                stampConstruct.ColorForground = binder.ColorForground;
                stampConstruct.Rotate = binder.RRotation;
                stampConstruct.Top = binder.RTop;
                stampConstruct.Left = binder.RLeft;
                stampConstruct.Background = binder.IsBackground;
                stampConstruct.PageType = binder.PageType;
                stampConstruct.pageInt = intergerArray;
            }

            if (binder.StampType == StampType.Image)
            {
                stampConstruct.StampType = StampType.Image;
                stampConstruct.ImageFile = binder.RImageFile;
                Log(R.ActivityRunningStampingImageString, binder.RImageFile, PDFClient.Construct.PDF);
                stampConstruct.Rotate = binder.RRotation;
                // The image path is checked after the construct already holds it, and a missing
                // file is reported through Muffle as FileNotExist.
                if (!System.IO.File.Exists(stampConstruct.ImageFile))
                {
                    Muffle(() =>
                    {
                        throw new ActivityException(FileError.FileNotExist, R.ErrorFileNotExist_f, stampConstruct.ImageFile);
                    });
                }
                // Only image stamps set Height and Width.
                stampConstruct.Height = binder.RHeight;
                stampConstruct.Width = binder.RWidth;
                stampConstruct.Top = binder.RTop;
                stampConstruct.Left = binder.RLeft;
                stampConstruct.Background = binder.IsBackground;
                stampConstruct.PageType = binder.PageType;
                stampConstruct.pageInt = intergerArray;
            }

            if (binder.StampType == StampType.Page)
            {
                stampConstruct.StampType = StampType.Page;
                stampConstruct.PDFFile = binder.RPDFFile;
                // Unlike the other two branches, this log entry names only the source PDF, not the
                // target.
                Log(R.ActivityRunningStampingPageString, binder.RPDFFile);

                stampConstruct.Rotate = binder.RRotation;
                if (!System.IO.File.Exists(stampConstruct.PDFFile))
                {
                    Muffle(() =>
                    {
                        throw new ActivityException(FileError.FileNotExist, R.ErrorFileNotExist_f, stampConstruct.PDFFile);
                    });
                }

                // RPageIndex is copied only for page stamps, separately from the pageInt list
                // shared by all branches.
                stampConstruct.PageIndex = binder.RPageIndex;
                stampConstruct.Top = binder.RTop;
                stampConstruct.Left = binder.RLeft;
                stampConstruct.Background = binder.IsBackground;
                stampConstruct.PageType = binder.PageType;
                stampConstruct.pageInt = intergerArray;
            }
            Progress = 60;
            try
            {
                ThreadExecution.Execute(() => PDFClient.Stamp(stampConstruct), this);                
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Muffle(() =>
                {
                    throw new ActivityException(PDFError.ErrorStampText, R.ErrorStampTextError_f, ex.Message);
                });
            }

            if (!binder.UseSession)
            {
                // The non-reader client is closed with CloseSession; this is skipped when
                // UseSession keeps it open.
                CloseSession(PDFClient, binder);
            }
            Progress = 90;
        }
    }
}
