/*
 * Passes a source PDF, its password and a start page to the client's Insert on the session PDF,
 * after checking that the source file exists and parsing any page list. The settings travel in a
 * SplitContruct, which gets the page list only for page-limited runs. The insert runs through
 * ThreadExecution.Execute, and the writable client is closed afterwards unless the session is
 * kept.
 */
using BelveNex.Plugins.File.Binders.PDFFile;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.File;
using BelveNex.Plugins.File.PDFUtility;
using BelveNex.Plugins.File.Constructs;
using System.IO;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Activities.PDFAction;
using System;
using System.Collections.Generic;
using BelveNex.Resources.Plugins.File;

namespace BelveNex.Plugins.File.Runtime.Activities.PDFFile
{
    [ActivityRuntime(Executes = typeof(InsertActivity))]
    public class InsertRuntime : PDFRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sessionName = args.SessionName;
            InsertBinder binder = ((InsertBinder)args.Binder);

            var PDFClient = default(BelveNex.Plugins.File.Core.PDFClient);
            var intergerArray = new List<int>();
            var insertConstruct = new SplitContruct();
            insertConstruct.Source = binder.RPDFSourcePort;
            insertConstruct.Password = binder.InsertPassword;
            insertConstruct.Page = binder.RStartPageNo;
            // The source is checked before any client is opened, so a missing file is reported
            // through Muffle as FileNotExist before any PDF work.
            if (!System.IO.File.Exists(binder.RPDFSourcePort))
            {
                Muffle(() =>
                {
                    throw new ActivityException(FileError.FileNotExist, R.ErrorFileNotExist_f, binder.RPDFSourcePort);
                });
            }
            Progress = 30;
            insertConstruct.PageType = binder.PageType;
            // PageNo is set only for PageType.Page, while the start page in Page is sent for every
            // page type.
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

                insertConstruct.PageNo = intergerArray;
            }
            Progress = 30;
            PDFClient = GetPDFClientCustom(binder);
            Log(R.ActivityRunningInsert, PDFClient.Construct.PDF);
            Progress = 60;
            try
            {
                ThreadExecution.Execute(() => PDFClient.Insert(insertConstruct), this);                
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ActivityException(PDFError.ErrorInsertPDF, R.ErrorInsertPDF_f, ex.Message);
            }

            if (!binder.UseSession)
            {
                // CloseSession pairs with GetPDFClientCustom, the non-reader client used here.
                CloseSession(PDFClient, binder);
            }
            Progress = 90;
        }
    }
}
