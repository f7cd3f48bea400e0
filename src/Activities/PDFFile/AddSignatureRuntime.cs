/*
 * Digitally signs a PDF with a certificate file. The certificate path is checked before a client
 * is obtained. A SignatureConstruct is then filled with the password, contact, location, reason,
 * an optional signature image, the placement box and the page. PDFClient.Sign runs inside
 * ThreadExecution.Execute. A direct session is then closed using the binder's save mode, while a
 * named session from Action.Sessions stays open.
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
    [ActivityRuntime(Executes = typeof(AddSignatureActivity))]
    public class AddSignatureRuntime : PDFRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sessionName = args.SessionName;
            AddSignatureBinder binder = (AddSignatureBinder)args.Binder;
            
            PDFClient PDFClient = null;
            string signFile = binder.RSignFile;
            // This check runs before GetPDFClientCustom, so a missing certificate is reported
            // through Muffle before any session is opened.
            if (!System.IO.File.Exists(signFile))
            {
                Muffle(() => { throw new ActivityException(FileError.ErrorFileNotExist, R.ErrorFileNotExist_f, signFile); });
            }
            Progress = 30;
            Log(R.ActivityAddSignature);
            PDFClient = GetPDFClientCustom(binder);
            Progress = 45;
            SignatureConstruct signConstruct = new SignatureConstruct();
            signConstruct.SignFile = signFile;
            signConstruct.SignatureType = binder.SignatureType;
            signConstruct.Password = binder.CertPassword;

            signConstruct.SignContact = binder.RSignContact;
            signConstruct.SignLocation = binder.RSignLocation;
            signConstruct.SignReason = binder.RSignReason;
            signConstruct.ISSignImage = binder.IsSetImage;
            // SignImage is read and checked only when IsSetImage is true; otherwise it keeps the
            // construct's default.
            if (binder.IsSetImage)
            {
                string signImage = binder.RSignImage;
                if (!System.IO.File.Exists(signImage))
                {
                    Muffle(() => { throw new ActivityException(FileError.ErrorFileNotExist, R.ErrorFileNotExist_f, signImage); });
                }
                signConstruct.SignImage = signImage;
            }
            // X comes from the left margin and Y from the center margin value; together with
            // Width, Height and Page they place the signature box.
            signConstruct.X = binder.RLeftMargin;
            signConstruct.Y = binder.RCenterMargin;
            signConstruct.Width = binder.RWidth;
            signConstruct.Height = binder.RHeight;
            signConstruct.Page = binder.RPage;
            signConstruct.Visible = binder.IsVisible;
            Progress = 60;
            try
            {
                ThreadExecution.Execute(() =>
                {
                    PDFClient.Sign(signConstruct);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Muffle(() => { throw new ActivityException(PDFError.ErrorSignPDF, R.ErrorSignPDF_f, ex.Message); });
            }
            if (!binder.UseSession)
            {
                CloseSession(PDFClient, binder);
            }

            Progress = 90;
        }
    }
}
