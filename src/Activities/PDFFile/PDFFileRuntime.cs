/*
 * Runs the PDF activities of a workflow: one runtime class per activity, chosen by the
 * ActivityRuntime attribute. Each ExecuteStep reads its typed binder, copies the settings into a
 * construct, and hands the work to a PDFClient or to CreatePDF. Most runtimes get the client from
 * the PDFRuntime helpers GetPDFClientCustom or GetPDFClientReaderCustom, then call the matching
 * close helper only when the binder's UseSession is false. Create and Save derive from
 * ActivityRuntime instead; Save picks up a client already held in Action.Sessions. Failures are
 * mostly reported through Muffle, and Progress is stepped through 30, 60 and 90 as the work
 * advances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Activities.PDFAction;
using BelveNex.Plugins.File.Binders.PDFFile;
using BelveNex.Plugins.File.Constructs;
using BelveNex.Plugins.File.Core;
using BelveNex.Plugins.File.PDFUtility;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Resources.Plugins.File;

namespace BelveNex.Plugins.File.Runtime.Activities.PDFFile
{
    /// <summary>
    /// Builds a new PDF without opening a PDF session. The binder's ConvertFrom value (Text, HTML,
    /// TextFile or File) decides which binder fields are copied into the CreatePDFConstruct before
    /// CreatePDF runs.
    /// </summary>
    [ActivityRuntime(Executes = typeof(CreateActivity))]
    public class CreateRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            Progress = 30;

            var binder = (CreateBinder)args.Binder;
            
            var cConstruct = new CreatePDFConstruct();

            cConstruct.ConvertFrom = binder.ConvertFrom;
            string destionationPDF = binder.RPDFDestination;
            bool overwriteIfdocumentExist = binder.PDFExist;

            // A destination with no extension gets one appended, so "C:\out\report" becomes
            // "C:\out\report.pdf" and then passes the check below.
            if (string.IsNullOrEmpty(Path.GetExtension(destionationPDF)))
            {
                destionationPDF = destionationPDF + ".pdf";
            }

            // The comparison ignores case, so "report.PDF" is accepted. Any other extension, such
            // as "report.txt", is thrown directly instead of going through Muffle, so it stops the
            // activity before any file is checked or written.
            if (!Path.GetExtension(destionationPDF).Equals(".pdf", StringComparison.InvariantCultureIgnoreCase))
            {

                throw new ActivityException(FileError.PdfDestionationNotExist, R.FileExternsioWrong_f, destionationPDF);
            }
            else if(System.IO.File.Exists(destionationPDF))
            {
                
                 // When the file already exists and overwriting is off, the error goes through
                 // Muffle, and if Muffle lets the task go on, the existing file is left as it is.
                 // Otherwise creation goes on and writes to the same path.
                 if (!overwriteIfdocumentExist)
                    {
                        Muffle(() => { throw new ActivityException(FileError.PdfDestionationNotExist, R.FileExist_f, destionationPDF); });
                        return;
                    }
            }
           
            Log(R.CreatingPDFRunning, destionationPDF);

            // For plain text, font, size and colours are copied only when IsSetFont is true.
            // Otherwise those construct fields keep their initial values.
            if (binder.ConvertFrom == Actions.ConvertFrom.Text)
            {
                cConstruct.Text = binder.RPDFText;
                cConstruct.IsSetFont = binder.IsSetFont;
                if (binder.IsSetFont)
                {
                    cConstruct.Font = binder.Font;
                    cConstruct.Size = binder.RSize;
                    cConstruct.ColorForgroundFont = binder.ColorForgroundFont;
                    cConstruct.ColorBackgroundFont = binder.ColorBackgroundFont;
                }
            }
            // HTML input uses only the text, so no font settings are copied even when IsSetFont is
            // true.
            if (binder.ConvertFrom == Actions.ConvertFrom.HTML)
            {
                cConstruct.Text = binder.RPDFText;
            }

            if (binder.ConvertFrom == Actions.ConvertFrom.TextFile)
            {
                cConstruct.Source = binder.RPDFSource;
                // A missing source file is reported through Muffle. If Muffle returns, the
                // remaining settings are still copied and the conversion is still attempted with
                // that same path.
                if (!System.IO.File.Exists(binder.RPDFSource))
                {
                    Muffle(() => { throw new ActivityException(FileError.PdfDestionationNotExist, R.ErrorFileNotExist_f, binder.RPDFSource); });
                }
                cConstruct.IsSetFont = binder.IsSetFont;                
                if (binder.IsSetFont)
                {
                    cConstruct.Font = binder.Font;
                    cConstruct.Size = binder.RSize;
                    cConstruct.ColorForgroundFont = binder.ColorForgroundFont;
                    cConstruct.ColorBackgroundFont = binder.ColorBackgroundFont;
                }
            }

            if (binder.ConvertFrom == Actions.ConvertFrom.File)
            {
                cConstruct.Source = binder.RPDFSource;
                // Same existence check as the TextFile branch, but a generic file source takes no
                // font settings.
                if (!System.IO.File.Exists(binder.RPDFSource))
                {
                    Muffle(() => { throw new ActivityException(FileError.PdfDestionationNotExist, R.ErrorFileNotExist_f, binder.RPDFSource); });
                }
            }

            cConstruct.Left = binder.RLeftMargin;
            cConstruct.Top = binder.RCenterMargin;
            cConstruct.Bottom = binder.RWidth;
            cConstruct.Right = binder.RHeight;

            // Set after the extension handling above, so the construct receives the
            // ".pdf"-suffixed path that was also checked for existence.
            cConstruct.Destination = destionationPDF;

            Progress = 60;

            try
            {
                // The conversion runs through ThreadExecution.Execute with this runtime passed in.
                // The CreatePDF instance is made inside the delegate rather than outside it.
                ThreadExecution.Execute(() =>
                {
                    var cpdf = new CreatePDF();
                    cpdf.CreatePDFFrom(cConstruct);
                }, this);
            }
            catch (AmAbortException)
            {
                // Must stay ahead of the general catch. An abort is rethrown unchanged instead of
                // being wrapped into a CreatePDFException.
                throw;
            }
            catch (Exception ex)
            {
                // Creation failures are thrown directly, not muffled, and only the inner
                // exception's message is kept in the new error.
                throw new ActivityException(PDFError.CreatePDFException, R.CreatePDFError_f, ex.Message);
            }

            Progress = 90;
        }
    }
    /// <summary>
    /// Reads the signatures of the session's PDF into a dataset named by the binder, using the
    /// reader form of the client helper.
    /// </summary>
    [ActivityRuntime(Executes = typeof(GetSignatureActivity))]
    public class GetSignatureRuntime : PDFRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var sessionName = args.SessionName;
            var binder = (GetSignatureBinder)args.Binder;

            PDFClient pdfReader = null;

            string tableName = binder.RDataset;
            var table = new DataSet(new[] { "FileName", "SignatureName", "Verify", "SignatureReason", "SignatureLocation", "SignatureDateTime", "SignerName", "ContactInfo", "CoversWholeDocument", "Revision" });

            Progress = 30;
            pdfReader = GetPDFClientReaderCustom(binder);
            Log(R.ActivityRunningGetSignature, pdfReader.Construct.PDF);
            Progress = 60;

            try
            {
                table = pdfReader.GetSignature();
                // The dataset is created only if GetSignature succeeds. On an exception no dataset
                // named tableName is created by this step.
                CreateDataset(tableName, table);
            }
            catch (Exception ex)
            {
                Muffle(() => { throw new ActivityException(PDFError.GetSignatureException, R.ErrorVerifyPDF_f, ex.Message); });
            }

            // With UseSession true the reader stays open for later activities in the same session.
            // Otherwise it is closed here, including after a muffled failure.
            if (binder.UseSession == false)
            {
                CloseSessionReader(pdfReader, binder);
            }

            Progress = 90;
        }
    }

    /// <summary>
    /// Reads one AcroForm field by name and stores its value in the variable named by the binder.
    /// </summary>
    [ActivityRuntime(Executes = typeof(GetFieldValueActivity))]
    public class GetFieldValueRuntime : PDFRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var sessionName = args.SessionName;
            var binder = (GetFieldValueBinder)args.Binder;

            PDFClient pdfReader = null;

            string variableName = binder.RResultVariable;
            string fieldValue = string.Empty;
            string fieldName = binder.RFieldName;
            
            Progress = 30;
            pdfReader = GetPDFClientReaderCustom(binder);
            Log(R.ActivityRunningGetFieldValue, fieldName);
            Progress = 60;

            try
            {
                fieldValue = pdfReader.GetFieldValue(fieldName);
                // Runs only after GetFieldValue returns. If the read throws, the variable keeps
                // whatever value it had before.
                UpdateVariable(variableName, fieldValue);
            }
            catch (Exception ex)
            {
                Muffle(() => { throw new ActivityException(PDFError.GetFieldValueException, R.ErrorPageDelete_f, ex.Message); });
            }

            if (binder.UseSession == false)
            {
                CloseSessionReader(pdfReader, binder);
            }

            Progress = 90;
        }
    }

    /// <summary>
    /// Encrypts the session's PDF with an open password and level, plus optional permission rules.
    /// </summary>
    [ActivityRuntime(Executes = typeof(EncryptActivity))]
    public class EncryptRuntime : PDFRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var sessionName = args.SessionName;
            var binder = (EncryptBinder)args.Binder;

            var encryptConstruct = new EncryptionConstruct();
            PDFClient PDFClient = null;
            encryptConstruct.OpenPassword = binder.OpenPassword;
            encryptConstruct.EncryptionLevel = binder.EncryptionLevel;

            // The permission password and the print, change and copy flags are copied only when
            // IsSetPermission is true. Otherwise the construct keeps its initial values, including
            // IsSetPermission itself.
            if (binder.IsSetPermission)
            {
                encryptConstruct.IsSetPermission = binder.IsSetPermission;
                encryptConstruct.PermissionPassword = binder.PermissionPassword;
                encryptConstruct.PrintAllow = binder.PrintAllow;
                encryptConstruct.ChangeAllow = binder.ChangeAllow;
                encryptConstruct.CopyAllow = binder.CopyAllow;
            }

            Progress = 30;
            PDFClient = GetPDFClientCustom(binder);
            Log(R.ActivityRunningEncrypting, PDFClient.Construct.PDF);
            Progress = 60;
            try
            {
                // Abort exceptions are rethrown below. Any other exception is turned into an
                // EncryptException and passed to Muffle, after which the session close check still
                // runs.
                ThreadExecution.Execute(() => PDFClient.Encrypt(encryptConstruct), this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Muffle(() => { throw new ActivityException(PDFError.EncryptException, R.ErrorEncryptFile_f, ex.Message); });
            }

            if (binder.UseSession == false)
            {
                CloseSession(PDFClient, binder);
            }

            Progress = 90;
        }
    }

    /// <summary>
    /// Decrypts the session's PDF. Decrypt takes no construct, so only the client opened from the
    /// binder is used.
    /// </summary>
    [ActivityRuntime(Executes = typeof(DecryptActivity))]
    public class DecryptRuntime : PDFRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var sessionName = args.SessionName;
            var binder = (DecryptBinder)args.Binder;

            PDFClient PDFClient = null;

            Progress = 30;
            PDFClient = GetPDFClientCustom(binder);
            Log(R.ActivityRunningDecrypting, PDFClient.Construct.PDF);
            Progress = 60;

            try
            {
                ThreadExecution.Execute(() => PDFClient.Decrypt(), this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Muffle(() => { throw new ActivityException(PDFError.DecryptException, R.ErrorDecryptFile_f, ex.Message); });
            }

            if (binder.UseSession == false)
            {
                CloseSession(PDFClient, binder);
            }

            Progress = 90;
        }
    }

    /// <summary>
    /// Fills AcroForm fields with name and value pairs taken from the binder's list.
    /// </summary>
    [ActivityRuntime(Executes = typeof(SetActivity))]
    public class SetRuntime : PDFRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var sessionName = args.SessionName;
            var binder = (SetBinder)args.Binder;

            PDFClient pdfClient = null;

            var construct = new AcroFormContruct();

            var fieldNames = new List<string>();
            var fieldValues = new List<string>();

            // Each item's name and value are passed through Evaluate and appended in list order.
            // The two lists therefore stay index-aligned: item 2's name pairs with item 2's value.
            foreach (var ListItem in binder.ListItems)
            {
                fieldNames.Add(Evaluate(ListItem.FieldNames));
                fieldValues.Add(Evaluate(ListItem.FieldValues));
            }

            construct.FieldNames = fieldNames;
            construct.FieldValues = fieldValues;

            Progress = 30;

            pdfClient = GetPDFClientCustom(binder);
            Log(R.ActivityRunningsetAcroForm, pdfClient.Construct.PDF);
            Progress = 60;

            try
            {
                // FillAcroFormField is called directly, not through ThreadExecution.Execute as
                // Encrypt and Decrypt are.
                pdfClient.FillAcroFormField(construct);
            }
            catch (Exception ex)
            {
                Muffle(() =>
                {
                    throw new ActivityException(PDFError.AcroFormFillPDFException, R.AcroFormFillPDFError,
                    ex.Message.ToString());
                });
            }

            if (binder.UseSession == false)
            {
                CloseSession(pdfClient, binder);
            }

            Progress = 90;
        }

    }

    /// <summary>
    /// Ends work on an existing PDF session by cancelling, saving in place, or saving to a new
    /// path. The client is looked up in Action.Sessions by the binder's SessionName rather than
    /// opened here.
    /// </summary>
    [ActivityRuntime(Executes = typeof(SaveActivity))]
    public class SaveRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var sessionName = args.SessionName;
            var binder = (SaveBinder)args.Binder;

            PDFClient PDFClient = null;

            Progress = 30;

            PDFClient = Action.Sessions[binder.SessionName] as PDFClient;
            var pdfClosingContruct = new PDFClosingContruct();
            // The binder's three modes map one-to-one onto PDFEndSessionSave. Only Save writes a
            // log line, and only SaveAs sets the destination path on the closing construct.
            if (binder.PDFEndSessionSaveMini == PDFEndSessionSaveMini.Cancel)
            {
                pdfClosingContruct.PDFEndSessionSave = PDFEndSessionSave.Cancel;
            }
            if (binder.PDFEndSessionSaveMini == PDFEndSessionSaveMini.Save)
            {
                Log(R.ActivityRunningSavePDF, PDFClient.Construct.PDF);
                pdfClosingContruct.PDFEndSessionSave = PDFEndSessionSave.Save;
            }
            if (binder.PDFEndSessionSaveMini == PDFEndSessionSaveMini.SaveAs)
            {
                pdfClosingContruct.PDFEndSessionSave = PDFEndSessionSave.SaveAs;
                pdfClosingContruct.PDF = binder.RPDFDestination;
            }

            Progress = 60;

            try
            {
                // The closing construct goes to Save in every mode, including Cancel. Any
                // exception is rethrown as an ActivityException directly instead of being muffled.
                ThreadExecution.Execute(() => PDFClient.Save(pdfClosingContruct), this);
            }
            catch (Exception ex)
            {
                throw new ActivityException(PDFError.PageDeleteException, R.ErrorPageDelete_f, ex.Message);
            }


            Progress = 90;
        }
    }

    /// <summary>
    /// Verifies the signature named by the binder and stores the result in a dataset. It uses the
    /// writable client helper rather than the reader, and writes no log line before verifying.
    /// </summary>
    [ActivityRuntime(Executes = typeof(VerifySignatureActivity))]
    public class VerifySignatureRuntime : PDFRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var sessionName = args.SessionName;
            var binder = (VerifySignatureBinder)args.Binder;

            PDFClient pdfClient = null;

            string signName = binder.RSignName;
            string tableName = binder.RDataset;

            var table = new DataSet(new[] { "FileName", "SignatureName", "Verify", "SignatureReason", "SignatureLocation", "SignatureDateTime", "SignerName", "ContectInfo", "CoversWholeDocument", "Revision" });

            Progress = 30;
            pdfClient = GetPDFClientCustom(binder);
            Progress = 60;

            try
            {
                // The table returned by Verify replaces the local one and is stored under
                // tableName. On failure no dataset is created before the error goes to Muffle.
                table = pdfClient.Verify(signName);
                CreateDataset(tableName, table);
            }
            catch (Exception ex)
            {
                Muffle(() => { throw new ActivityException(PDFError.VerifySignatureException, R.ErrorVerifyPDF_f, ex.Message); });
            }

            if (binder.UseSession == false)
            {
                CloseSession(pdfClient, binder);
            }

            Progress = 90;
        }
    }

    /// <summary>
    /// Flattens either every AcroForm field or a single named one in the session's PDF.
    /// </summary>
    [ActivityRuntime(Executes = typeof(FlattenActivity))]
    public class FlattenRuntime : PDFRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var sessionName = args.SessionName;
            var binder = (FlattenBinder)args.Binder;
            var contruct = new AcroFormContruct();
            contruct.AcroFormFileds = binder.AcroFormFileds;//true if all and false if need particular Field

            PDFClient pdfClient = null;

            Progress = 30;
            pdfClient = GetPDFClientCustom(binder);
            Log(R.ActivityRunningDisable, pdfClient.Construct.PDF);
            Progress = 60;

            // A field name is set only when AcroFormFileds is False, meaning one particular field.
            // When all fields are chosen, FieldName stays unset.
            if (binder.AcroFormFileds == AcroFormFileds.False)
            {
                contruct.FieldName = binder.RFieldName;
            }

            try
            {
                pdfClient.FlattenAcroFormFieldInfo(contruct);
            }
            catch (Exception ex)
            {
                Muffle(() =>
                {
                    throw new ActivityException(PDFError.AcroFormFlattenPDFError, R.ErrorAcroFormFlattenPDF_f,
                    ex.Message.ToString());
                });
            }

            if (binder.UseSession == false)
            {
                CloseSession(pdfClient, binder);
            }

            Progress = 90;
        }
    }

    /// <summary>
    /// Collects AcroForm field details into a dataset, optionally limited to one field and to
    /// specific pages.
    /// </summary>
    [ActivityRuntime(Executes = typeof(GetActivity))]
    public class GetRuntime : PDFRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var sessionName = args.SessionName;
            var binder = (GetBinder)args.Binder;

            PDFClient pdfClient = null;

            var contruct = new AcroFormContruct();
            contruct.AcroFormFileds = binder.AcroFormFileds;
            contruct.PageType = binder.PageType;
            string tableName = binder.RDataset;

            string pageNoValues = string.Empty;
            List<int> intPageNo = new List<int>();
            var table = new DataSet(new[] { "FieldName", "FieldValue", "FieldType", "X", "Y", "Width", "Height", "PageNumber" });


            Progress = 30;
           
            if (binder.AcroFormFileds == AcroFormFileds.False)
            {
                contruct.FieldName = binder.RFieldName;
            }

            // The page text from the binder is parsed by PageNumber.GetIntArray. If parsing throws
            // and Muffle returns, intPageNo is still the empty list created above, so PageNo is
            // set to an empty list.
            if (binder.PageType == PageType.SpecificPages)
            {
                pageNoValues = binder.PageNo;

                try
                {
                    intPageNo = PageNumber.GetIntArray(pageNoValues);
                }
                catch (Exception)
                {
                    Muffle(() => { throw new ActivityException(PDFError.PageNoNotCorrect, R.ErrorPageNoNotValid_f); });
                }

                contruct.PageNo = intPageNo;                       
            }

            Progress = 45;
            // The client is opened only after the field and page options are resolved. A
            // page-number error is therefore reported before the PDF is opened.
            pdfClient = GetPDFClientReaderCustom(binder);
            Log(R.ActivityRunningGetFields, pdfClient.Construct.PDF);
            Progress = 60;

            try
            {
                // The construct carries the field choice, page type and page list. The returned
                // table replaces the local one and becomes the dataset named tableName.
                table = pdfClient.GetAcroFormFieldInfo(contruct);
                CreateDataset(tableName, table);
            }
            catch (Exception ex)
            {
                Muffle(() =>
                {
                    throw new ActivityException(PDFError.AcroFormPDFError, R.ErrorAcroFormPDF_f,
                    ex.Message.ToString());
                });
            }

            // With UseSession false the reader is closed here, after the dataset step whether it
            // succeeded or was muffled.
            if (binder.UseSession == false)
            {
                CloseSessionReader(pdfClient, binder);
            }

            Progress = 90;
        }
    }

}
