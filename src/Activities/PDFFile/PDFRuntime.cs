/*
 * Base class for the PDF activity runtimes, supplying how a PDFClient is obtained and how it is
 * ended. A step either opens a direct session, by building a PDFConfigContruct and calling
 * CreateSession, or takes an existing client from Action.Sessions by name; binder.UseSession alone
 * picks the path. The session path serves SessionBinder, can target an existing or a new file, and
 * ends with a chosen save mode. The reader path serves SessionReaderBinder, opens an existing
 * file, and ends with PDFSave. Derived steps call a getter first and the matching close method
 * last, and close only when UseSession is false.
 */
using System;
using BelveNex.Plugins.File.Activities.FTPAction;
using BelveNex.Plugins.File.Activities.MetafileAction;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Binders.PDFFile;
using BelveNex.Plugins.File.Binders.Syncronization;
using BelveNex.Plugins.File.Core;
using BelveNex.Plugins.File.Constructs;
using BelveNex.Plugins.File.FTP;
using BelveNex.Plugins.File.Metafile;
using BelveNex.Plugins.File.Runtime;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.File;
using BelveNex.Plugins.Types;
using System.IO;

namespace BelveNex.Plugins.File.Runtime.Activities.PDFFile
{
    public abstract class PDFRuntime : ActivityRuntime
    {
        /// <summary>
        /// Builds the open settings for a direct session. Existing mode reads RExistingPDF and
        /// Password and requires the file to exist. New mode reads RNewPDF and reports an error
        /// through Muffle only when the file already exists and PDFExist is false. For any other
        /// PDFSessionType, PDF and Password keep the construct's defaults.
        /// </summary>
        protected PDFConfigContruct CreatePDFClient(SessionBinder binder)
        {
            PDFConfigContruct construct = new PDFConfigContruct();
            // PDF Details
            construct.PDFSessionType = binder.PDFSessionType;
            if (binder.PDFSessionType == PDFSessionType.Existing)
            {
                construct.PDF = binder.RExistingPDF;
                if (!System.IO.File.Exists(construct.PDF))
                {
                    Muffle(() => { throw new ActivityException(FileError.ErrorFileNotExist, R.ErrorFileNotExist_f, construct.PDF); });
                }
                construct.Password = binder.Password;
            }

            // New
            if (binder.PDFSessionType == PDFSessionType.New)
            {
                construct.PDF = binder.RNewPDF;
                // Example: if RNewPDF names a file that exists, PDFExist true raises no error,
                // while PDFExist false sends ErrorFileAlreadyExist through Muffle.
                bool bExist = binder.PDFExist;
                if (System.IO.File.Exists(construct.PDF))
                {
                    if (!bExist)
                    {
                        Muffle(() => { throw new ActivityException(FileError.ErrorFileAlreadyExist, R.FileExist_f, construct.PDF); });
                    }
                }
            }


            return construct;
        }

        /// <summary>
        /// Returns the client a session-based step works on; the two branches test UseSession and
        /// its negation, so one of them runs. Any failure while constructing the client or calling
        /// CreateSession is rethrown as ErrorSessionNotValid directly, not through Muffle, and so
        /// propagates out of the calling step.
        /// </summary>
        protected PDFClient GetPDFClientCustom(SessionBinder binder)
        {
            PDFClient pdfclient = null;

            // Direct connecction
            if (!binder.UseSession)
            {
                PDFConfigContruct builder = CreatePDFClient(binder);
                try
                {
                    pdfclient = new PDFClient(builder);
                    pdfclient.CreateSession();
                }
                catch (Exception ex)
                {
                    throw new ActivityException(PDFError.ErrorSessionNotValid, R.ErrorSessionNotValid_f, ex.Message);
                }
            }
            // Session
            if (binder.UseSession)
            {
                try
                {
                    // The as cast yields null when the stored session is not a PDFClient, and that
                    // null is returned as is; an exception raised by the lookup itself is wrapped
                    // as ErrorSessionNotValid.
                    pdfclient = Action.Sessions[binder.SessionName] as PDFClient;
                }
                catch (Exception ex)
                {
                    throw new ActivityException(PDFError.ErrorSessionNotValid, R.ErrorSessionNotValid_f, ex.Message);
                }
            }
            return pdfclient;
        }

        /// <summary>
        /// Reader counterpart of GetPDFClientCustom. A direct session here uses
        /// PDFSessionType.Existing with RExistingPDF and Password, so this path never creates a new
        /// file. A missing file is reported through Muffle before the client is built.
        /// </summary>
        protected PDFClient GetPDFClientReaderCustom(SessionReaderBinder binder)
        {
            PDFClient pdfclient = null;

            // Direct connecction
            if (!binder.UseSession)
            {
                PDFConfigContruct builder = new PDFConfigContruct();
                // PDF Detials
                builder.PDFSessionType = PDFSessionType.Existing;
                builder.PDF = binder.RExistingPDF;
                if (!System.IO.File.Exists(builder.PDF))
                {
                    Muffle(() => { throw new ActivityException(FileError.ErrorFileNotExist, R.ErrorFileNotExist_f, builder.PDF); });
                }
                builder.Password = binder.Password;

                try
                {
                    pdfclient = new PDFClient(builder);
                    pdfclient.CreateSession();
                }
                catch (Exception ex)
                {
                    throw new ActivityException(PDFError.ErrorSessionNotValid, R.ErrorSessionNotValid_f, ex.Message);
                }
            }
            // Session
            if (binder.UseSession)
            {
                try
                {
                    pdfclient = Action.Sessions[binder.SessionName] as PDFClient;
                }
                catch (Exception ex)
                {
                    throw new ActivityException(PDFError.ErrorSessionNotValid, R.ErrorSessionNotValid_f, ex.Message);
                }
            }
            return pdfclient;
        }

        /// <summary>
        /// Annotation variant: opens the existing file like the reader path, or returns the named
        /// session, and is closed with CloseSessionExistingFile so the change is saved.
        /// </summary>
        protected PDFClient GetPDFClientExistingFileCustom(AnnotationBinder binder)
        {
            return GetPDFClientReaderCustom(binder);
        }

        /// <summary>
        /// Saves the annotation change into the file itself, as CloseSession does in PDFSave mode.
        /// </summary>
        protected void CloseSessionExistingFile(PDFClient PDFClient, AnnotationBinder binder)
        {
            CloseSessionReader(PDFClient, binder);
        }

        /// <summary>
        /// Ends a session according to the binder's PDFEndSessionSaveMini choice, mapped one to one
        /// onto PDFEndSessionSave; only SaveCopy also sets a target path, from RPDFDestination. If
        /// the value matches none of the three, PDFEndSessionSave keeps the construct's default.
        /// EndSession failures are thrown as ErrorSessionNotValid.
        /// </summary>
        protected void CloseSession(PDFClient PDFClient, SessionBinder binder)
        {
            PDFClosingContruct construct = new PDFClosingContruct();
            // Mini text (setting), to Enum.
            // Select ComboBox[0] PDFSave
            // Select ComboBox[1] Auto Save
            // Select ComboBox[2] Save copy
            if (binder.PDFEndSessionSaveMini == PDFEndSessionSaveMini.PDFSave)
            {
                construct.PDFEndSessionSave = PDFEndSessionSave.PDFSave;
            }
            if (binder.PDFEndSessionSaveMini == PDFEndSessionSaveMini.AutoSave)
            {
                construct.PDFEndSessionSave = PDFEndSessionSave.AutoSave;
            }
            if (binder.PDFEndSessionSaveMini == PDFEndSessionSaveMini.SaveCopy)
            {
                construct.PDFEndSessionSave = PDFEndSessionSave.SaveCopy;
                construct.PDF = binder.RPDFDestination;
            }
            try
            {
                PDFClient.EndSession(construct);
            }
            catch (Exception ex)
            {
                throw new ActivityException(PDFError.ErrorSessionNotValid, R.ErrorSessionNotValid_f, ex.Message);
            }
        }

        /// <summary>
        /// Ends a reader session with the save mode fixed to PDFSave and no destination path set,
        /// whatever the binder holds.
        /// </summary>
        protected void CloseSessionReader(PDFClient PDFClient, SessionReaderBinder binder)
        {
            PDFClosingContruct construct = new PDFClosingContruct();
            // Select ComboBox[0] PDFSave
            construct.PDFEndSessionSave = PDFEndSessionSave.PDFSave;
            try
            {
                PDFClient.EndSession(construct);
            }
            catch (Exception ex)
            {
                throw new ActivityException(PDFError.ErrorSessionNotValid, R.ErrorSessionNotValid_f, ex.Message);
            }
        }

    }
}
