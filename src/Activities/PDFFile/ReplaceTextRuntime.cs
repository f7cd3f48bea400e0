/*
 * Replaces text in the client's PDF. The search and replacement strings, a regex flag and the
 * Occurance setting go into a ReplaceTextConstruct, optional font styling is added when IsSetFont
 * is set, and a page list is parsed for page-limited runs. The client is opened before the
 * construct is built, so an unparsable page string is reported after the PDF has already been
 * opened. The replace runs through ThreadExecution.Execute, and the client is closed afterwards
 * unless the session is kept.
 */
using BelveNex.Plugins.File.Binders.PDFFile;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.File.PDFUtility;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Activities.PDFAction;
using BelveNex.Plugins.File.Constructs;
using System;
using System.Collections.Generic;
using BelveNex.Resources.Plugins.File;

namespace BelveNex.Plugins.File.Runtime.Activities.PDFFile
{
    [ActivityRuntime(Executes = typeof(ReplaceTextActivity))]
    public class ReplaceTextRuntime : PDFRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sessionName = args.SessionName;
            ReplaceTextBinder binder = ((ReplaceTextBinder)args.Binder);
            string searchText = binder.RSearchText;
            string replaceText = binder.RReplaceText;
            bool regularExpression = binder.RegularExpression;

            var PDFClient = default(BelveNex.Plugins.File.Core.PDFClient);
            var intergerArray = new List<int>();
            Progress = 30;
            PDFClient = GetPDFClientCustom(binder);
            Log(R.ActivityRunningreplaceTextDesc, PDFClient.Construct.PDF);
            var replaceTextConstruct = new ReplaceTextConstruct();
            replaceTextConstruct.SearchText = searchText;
            replaceTextConstruct.ReplaceText = replaceText;
            replaceTextConstruct.Regex = regularExpression;
            replaceTextConstruct.Occurance = binder.Occurance;
            replaceTextConstruct.IsSetFont = binder.IsSetFont;
            // Font, size and both colours are copied only when IsSetFont is true; otherwise those
            // construct fields keep their defaults.
            if (binder.IsSetFont)
            {
                replaceTextConstruct.Font = binder.Font;
                replaceTextConstruct.Size = binder.RSize;
                replaceTextConstruct.ColorForground = binder.ColorForground;
                replaceTextConstruct.ColorBackground = binder.ColorBackground;
            }

            replaceTextConstruct.PageType = binder.PageType;
            // Only PageType.Page fills pageInt; other page types leave it unset, and the parsed
            // list stays empty.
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
                replaceTextConstruct.pageInt = intergerArray;
            }
            Progress = 60;
            try
            {
                ThreadExecution.Execute(() => PDFClient.ReplaceText(replaceTextConstruct), this);                
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ActivityException(PDFError.ErrorReplaceText, R.ErrorReplaceText_f, ex.Message.ToString());
            }

            if (!binder.UseSession)
            {
                // This is skipped when UseSession is set, leaving the client open for the session.
                CloseSession(PDFClient, binder);
            }
            Progress = 90;
        }
    }
}
