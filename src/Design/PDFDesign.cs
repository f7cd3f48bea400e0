/*
 * Design-time types for the PDF steps: option enums, an error enum, one empty activity class per
 * step, the binders that hold each step's settings, and construct classes with matching fields.
 * The binders form a small tree. SessionReaderBinder names the document a step reads,
 * SessionBinder adds new-file and save options for steps that change it, and AnnotationBinder adds
 * ExistingPDF for the annotation steps. The remaining binders derive straight from ActivityBinder.
 * Page choices are a PageType plus text such as RPageNo in the binders, and a PageType plus a
 * List<int> in the constructs.
 */
using System.Collections.Generic;
using BelveNex.Plugins.Common;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Binders.PDFFile;

namespace BelveNex.Plugins.Common
{
    /// <summary>
    /// Placed in BelveNex.Plugins.Common rather than the file actions namespace;
    /// AddAnnotationBinder, DeleteAnnotationBinder and AnnotationConstruct all use it, and a new
    /// value starts at Text.
    /// </summary>
    public enum Annotation
    {
        Text,
        FreeText,
        Linear_Line,
        Square,
        Circle,
        Highlight,
        Stamp
    }
}

namespace BelveNex.Plugins.File.Actions
{
    /// <summary>
    /// Starts at 100 and rises by one per member, so the 26 members span 100 to 125 and never meet
    /// FileError's 0 to 66; ErrorPageNoNotValid, for example, is 113 here but 65 in FileError.
    /// Inserting a member shifts every later value, so new members go at the end.
    /// </summary>
    public enum PDFError
    {
        AcroFormFillPDFException = 100,
        AcroFormFlattenPDFError,
        AcroFormPDFError,
        BadRHythmKeySession,
        CreatePDFException,
        DecryptException,
        EncryptException,
        ErrorAddHeaderFooterText,
        ErrorClearPDF,
        ErrorExtractText,
        ErrorInsertPDF,
        ErrorMerge,
        ErrorPageDelete,
        ErrorPageNoNotValid,
        ErrorReplaceText,
        ErrorSearchText,
        ErrorSessionNotValid,
        ErrorSignPDF,
        ErrorSplit,
        ErrorStampText,
        GetFieldValueException,
        GetSignatureException,
        PageDeleteException,
        PageNoNotCorrect,
        PageNumberNoValid,
        VerifySignatureException
    }

    /// <summary>
    /// Existing is 0, so a new binder or construct points at an existing document until it is set
    /// to New.
    /// </summary>
    public enum PDFSessionType { Existing, New }

    /// <summary>
    /// PDFEndSessionSave and PDFEndSessionSaveMini list the same six members in the same order, so
    /// a cast between them keeps the name; EndSessionBinder and PDFClosingContruct use this one,
    /// while SessionBinder and SaveBinder use the Mini one.
    /// </summary>
    public enum PDFEndSessionSave { PDFSave, AutoSave, SaveCopy, Cancel, Save, SaveAs }

    public enum PDFEndSessionSaveMini { PDFSave, AutoSave, SaveCopy, Cancel, Save, SaveAs }

    /// <summary>
    /// CreateBinder has RPDFText and RPDFSource beside this choice, and CreatePDFConstruct has Text
    /// and Source.
    /// </summary>
    public enum ConvertFrom { Text, HTML, TextFile, File }

    /// <summary>
    /// The page choice used by most page-aware binders and constructs; All is 0 and so the default,
    /// and the page numbers themselves live in a separate field (RPageNo, PageNo or a
    /// List&lt;int&gt;).
    /// </summary>
    public enum PageType { All, Page, SpecificPages, PageNumber }

    /// <summary>
    /// An enum for a yes-or-no choice: False is 0 and True is 1, so the default is False.
    /// </summary>
    public enum AcroFormFileds { False, True }

    public enum StampType { Text, Image, Page }

    /// <summary>
    /// Has one member, so every SplitBinder and SplitContruct holds EveryXPage; the related text
    /// sits in RPage or Page.
    /// </summary>
    public enum SplitType { EveryXPage }

    public enum ExtractPDF { Text, Image, Pages }

    public enum ImageFormate { Png, Jpeg }

    public enum HeaderFooterType { Text, Image }

    public enum HeaderFooter { Header, Footer }

    /// <summary>
    /// Declared in BelveNex.Plugins.File.Actions; a file that also imports another namespace with a
    /// HorizontalAlignment type has to qualify the name.
    /// </summary>
    public enum HorizontalAlignment { Left, Center, Right }

    public enum Occurance { All, First }

    /// <summary>
    /// RC4_40 is 0 and so the default for EncryptBinder and EncryptionConstruct.
    /// </summary>
    public enum EncryptionLevel { RC4_40, RC4_128, AES_128, AES_256 }

    public enum SignatureType { Approval, Certified }

    public enum RemoveSignature { SingleSignature, AllSignatures }

    public enum AttachmentType { FileName, All }

    /// <summary>
    /// ByTitle is 0, the default for DeleteAnnotationBinder.RemoveAnnotationType; that binder also
    /// holds RAnnotationTitle.
    /// </summary>
    public enum RemoveAnnotations { ByTitle, All }
}

namespace BelveNex.Plugins.File.Activities.PDFAction
{
    /// <summary>
    /// One empty activity per PDF step, each fixed to a binder in Binders.PDFFile; several class
    /// names differ from their binder's, such as AddPDFAttachmentsActivity with AddAttachmentBinder
    /// and GetPDFInformationActivity with GetInfoBinder.
    /// </summary>
    public class AddAnnotationActivity : Activity<AddAnnotationBinder> { }
    public class AddHeaderFooterActivity : Activity<AddHeaderFooterBinder> { }
    public class AddPDFAttachmentsActivity : Activity<AddAttachmentBinder> { }
    public class AddSignatureActivity : Activity<AddSignatureBinder> { }
    public class ClearSignatureActivity : Activity<ClearSignatureBinder> { }
    public class ConvertActivity : Activity<ConvertBinder> { }
    public class CreateActivity : Activity<CreateBinder> { }
    public class CreateSessionActivity : Activity<CreateSessionBinder> { }
    public class DecryptActivity : Activity<DecryptBinder> { }
    /// <summary>
    /// DeleteActivity and GetActivity share names with the file steps' activities, and DeleteBinder
    /// and GetBinder share names with the Binders.File ones; the namespace is all that separates
    /// them.
    /// </summary>
    public class DeleteActivity : Activity<DeleteBinder> { }
    public class DeletePDFAnnotationsActivity : Activity<DeleteAnnotationBinder> { }
    public class DeletePDFAttachmentsActivity : Activity<DeleteAttachmentBinder> { }
    public class EncryptActivity : Activity<EncryptBinder> { }
    public class EndSessionActivity : Activity<EndSessionBinder> { }
    public class ExtractActivity : Activity<ExtractBinder> { }
    public class ExtractPDFAttachmentsActivity : Activity<ExtractAttachmentBinder> { }
    public class FlattenActivity : Activity<FlattenBinder> { }
    public class GetActivity : Activity<GetBinder> { }
    public class GetAttachmentInformationActivity : Activity<GetAttachmentInfoBinder> { }
    public class GetFieldValueActivity : Activity<GetFieldValueBinder> { }
    public class GetPDFInformationActivity : Activity<GetInfoBinder> { }
    public class GetSignatureActivity : Activity<GetSignatureBinder> { }
    public class InsertActivity : Activity<InsertBinder> { }
    public class ListAnnotationsActivity : Activity<ListAnnotationsBinder> { }
    public class MergeActivity : Activity<MergeBinder> { }
    public class ReplaceTextActivity : Activity<ReplaceTextBinder> { }
    public class SaveActivity : Activity<SaveBinder> { }
    public class SearchTextActivity : Activity<SearchTextBinder> { }
    public class SetActivity : Activity<SetBinder> { }
    public class SplitActivity : Activity<SplitBinder> { }
    public class StampActivity : Activity<StampBinder> { }
    public class VerifySignatureActivity : Activity<VerifySignatureBinder> { }
}

namespace BelveNex.Plugins.File.Binders.PDFFile
{
    /// <summary>A reading step's document: an existing file, or the named session.</summary>
    public abstract class SessionReaderBinder : ActivityBinder
    {
        public bool UseSession { get; set; }
        public string SessionName { get; set; }
        public string RExistingPDF { get; set; }
        /// <summary>
        /// The password of the document named here; MergeBinder and InsertBinder add MergePassword
        /// and InsertPassword for their second documents, and AddSignatureBinder adds CertPassword.
        /// </summary>
        public string Password { get; set; }
    }

    /// <summary>A changing step's document: an existing or a new file, or the named session, and how it is saved.</summary>
    public abstract class SessionBinder : SessionReaderBinder
    {
        /// <summary>
        /// PDFSessionType (Existing by default) sits with RNewPDF and PDFExist, so a changing step
        /// can name a new file as well as an existing one.
        /// </summary>
        public PDFSessionType PDFSessionType { get; set; }
        public string RNewPDF { get; set; }
        public bool PDFExist { get; set; }
        /// <summary>
        /// Defaults to PDFSave, the Mini enum's zero member; RPDFDestination is the path field
        /// beside it.
        /// </summary>
        public PDFEndSessionSaveMini PDFEndSessionSaveMini { get; set; }
        public string RPDFDestination { get; set; }
    }

    /// <summary>An annotation step's document: the existing file, or the named session.</summary>
    public abstract class AnnotationBinder : SessionReaderBinder
    {
        /// <summary>
        /// A plain ExistingPDF beside the inherited RExistingPDF; they are separate properties.
        /// </summary>
        public string ExistingPDF { get; set; }
    }

    /// <summary>
    /// No members of its own; ConvertActivity's settings are only what ActivityBinder provides.
    /// </summary>
    public class ConvertBinder : ActivityBinder { }

    /// <summary>
    /// Derives from ActivityBinder, not SessionBinder, so it has no session name or save choice;
    /// its margins are RLeftMargin, RCenterMargin, RWidth and RHeight, while CreatePDFConstruct
    /// names its four as Left, Top, Right and Bottom.
    /// </summary>
    public class CreateBinder : ActivityBinder
    {
        public ConvertFrom ConvertFrom { get; set; }
        public string RPDFDestination { get; set; }
        public bool PDFExist { get; set; }
        public string RPDFText { get; set; }
        public string RPDFSource { get; set; }
        public bool IsSetFont { get; set; }
        public string Font { get; set; }
        public string RSize { get; set; }
        public string ColorForgroundFont { get; set; }
        public string ColorBackgroundFont { get; set; }
        public string RLeftMargin { get; set; }
        public string RCenterMargin { get; set; }
        public string RWidth { get; set; }
        public string RHeight { get; set; }
    }

    /// <summary>
    /// Stands apart from the SessionBinder tree: it holds both RExistingPDF and RNewPDF with
    /// PDFSessionType beside them, and carries no SessionName.
    /// </summary>
    public class CreateSessionBinder : ActivityBinder
    {
        public PDFSessionType PDFSessionType { get; set; }
        public string RExistingPDF { get; set; }
        public string RNewPDF { get; set; }
        public string Password { get; set; }
        public bool PDFExist { get; set; }
    }

    public class EndSessionBinder : ActivityBinder
    {
        /// <summary>
        /// Uses the full PDFEndSessionSave enum; unlike SaveBinder, it has no SessionName.
        /// </summary>
        public PDFEndSessionSave PDFEndSessionSave { get; set; }
        public string RPDFDestination { get; set; }
    }

    public class SaveBinder : ActivityBinder
    {
        public string SessionName { get; set; }
        public PDFEndSessionSaveMini PDFEndSessionSaveMini { get; set; }
        public string RPDFDestination { get; set; }
    }

    public class MergeBinder : SessionBinder
    {
        /// <summary>
        /// MergePassword is separate from the inherited Password, which belongs to the document
        /// being changed.
        /// </summary>
        public string RMergePDF { get; set; }
        public string MergePassword { get; set; }
    }

    public class InsertBinder : SessionBinder
    {
        public string RPDFSourcePort { get; set; }
        public string InsertPassword { get; set; }
        /// <summary>
        /// RStartPageNo and RPageNo are text; PageType starts at All.
        /// </summary>
        public string RStartPageNo { get; set; }
        public PageType PageType { get; set; }
        public string RPageNo { get; set; }
    }

    public class DeleteBinder : SessionBinder
    {
        public string RPageNo { get; set; }
    }

    /// <summary>
    /// A reader, not a SessionBinder, so it has no new-file or save options; its output folder is
    /// RPDFDestinationSplitFolder.
    /// </summary>
    public class SplitBinder : SessionReaderBinder
    {
        public string RPDFDestinationSplitFolder { get; set; }
        public SplitType SplitType { get; set; }
        public string RPage { get; set; }
    }

    public class ExtractBinder : SessionReaderBinder
    {
        /// <summary>
        /// ExtractPDF starts at Text and ImageFormate at Png; RResultVariable and
        /// RPDFDestinationExtract are both here, and ExtractConstruct mirrors them as
        /// ResultVariable and PDFDestinationExtract.
        /// </summary>
        public ExtractPDF ExtractPDF { get; set; }
        public PageType PageType { get; set; }
        public string RPageNo { get; set; }
        public string RResultVariable { get; set; }
        public ImageFormate ImageFormate { get; set; }
        public string RPDFDestinationExtract { get; set; }
    }

    /// <summary>
    /// A reader with no save options; its output field is RDataset.
    /// </summary>
    public class SearchTextBinder : SessionReaderBinder
    {
        public string RSearchText { get; set; }
        public bool RegularExpression { get; set; }
        public PageType PageType { get; set; }
        public string RPageNo { get; set; }
        public string RDataset { get; set; }
    }

    public class ReplaceTextBinder : SessionBinder
    {
        public string RSearchText { get; set; }
        public string RReplaceText { get; set; }
        public bool RegularExpression { get; set; }
        /// <summary>
        /// Occurance starts at All.
        /// </summary>
        public Occurance Occurance { get; set; }
        public bool IsSetFont { get; set; }
        public string Font { get; set; }
        public string RSize { get; set; }
        public string ColorForground { get; set; }
        public string ColorBackground { get; set; }
        public PageType PageType { get; set; }
        public string RPageNo { get; set; }
    }

    public class StampBinder : SessionBinder
    {
        /// <summary>
        /// StampType starts at Text; the text, image and page fields all sit in this one binder, as
        /// they do in StampContruct.
        /// </summary>
        public StampType StampType { get; set; }
        public PageType PageType { get; set; }
        public string RPageNo { get; set; }
        public string RStampText { get; set; }
        public string Font { get; set; }
        public string RSize { get; set; }
        public string ColorForground { get; set; }
        public string ColorBackground { get; set; }
        public string RRotation { get; set; }
        public string RTop { get; set; }
        public string RLeft { get; set; }
        public bool IsBackground { get; set; }
        public string RImageFile { get; set; }
        public string RHeight { get; set; }
        public string RWidth { get; set; }
        public string RPDFFile { get; set; }
        public string RPageIndex { get; set; }
    }

    public class AddHeaderFooterBinder : SessionBinder
    {
        public HeaderFooter HeaderFooter { get; set; }
        public HeaderFooterType HeaderFooterType { get; set; }
        public string RHeaderText { get; set; }
        public string Font { get; set; }
        public string RSize { get; set; }
        public string ColorForground { get; set; }
        public string ColorBackground { get; set; }
        public string RCenterMargin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public string RImageFile { get; set; }
        public string RWidth { get; set; }
        public string RHeight { get; set; }
        public string RBottomMargin { get; set; }
    }

    /// <summary>
    /// A reader whose only addition is RDataset.
    /// </summary>
    public class GetInfoBinder : SessionReaderBinder
    {
        public string RDataset { get; set; }
    }

    public class EncryptBinder : SessionBinder
    {
        /// <summary>
        /// The same seven properties, with the same names and types, as EncryptionConstruct.
        /// </summary>
        public string OpenPassword { get; set; }
        public EncryptionLevel EncryptionLevel { get; set; }
        public bool IsSetPermission { get; set; }
        public string PermissionPassword { get; set; }
        public bool PrintAllow { get; set; }
        public bool ChangeAllow { get; set; }
        public bool CopyAllow { get; set; }
    }

    /// <summary>
    /// Adds nothing to SessionBinder; the inherited Password is its only password field.
    /// </summary>
    public class DecryptBinder : SessionBinder { }

    /// <summary>One form field and the value it gets; both are expressions.</summary>
    public class FieldItem
    {
        /// <summary>
        /// One name and one value per item despite the plural names; AcroFormContruct, by contrast,
        /// keeps names and values as two separate List&lt;string&gt; fields.
        /// </summary>
        public string FieldNames { get; set; }
        public string FieldValues { get; set; }
    }

    public class SetBinder : SessionBinder
    {
        /// <summary>
        /// Starts as an empty list, not null.
        /// </summary>
        public List<FieldItem> ListItems { get; set; } = new List<FieldItem>();
    }

    public class FlattenBinder : SessionBinder
    {
        /// <summary>
        /// Flatten and the PDF GetBinder both pair AcroFormFileds with RFieldName; AcroFormContruct
        /// has both as well, the name as FieldName.
        /// </summary>
        public AcroFormFileds AcroFormFileds { get; set; }
        public string RFieldName { get; set; }
    }

    public class GetBinder : SessionReaderBinder
    {
        public AcroFormFileds AcroFormFileds { get; set; }
        public string RFieldName { get; set; }
        public PageType PageType { get; set; }
        /// <summary>
        /// PageNo here is a plain string, where most PDF binders use RPageNo; ListAnnotationsBinder
        /// likewise has PageNo and Dataset.
        /// </summary>
        public string PageNo { get; set; }
        public string RDataset { get; set; }
    }

    public class GetFieldValueBinder : SessionReaderBinder
    {
        public string RFieldName { get; set; }
        public string RResultVariable { get; set; }
    }

    public class GetSignatureBinder : SessionReaderBinder
    {
        public string RDataset { get; set; }
    }

    /// <summary>
    /// Derives from SessionBinder, so it carries save options although its named output is
    /// RDataset.
    /// </summary>
    public class VerifySignatureBinder : SessionBinder
    {
        public string RSignName { get; set; }
        public string RDataset { get; set; }
    }

    public class AddSignatureBinder : SessionBinder
    {
        /// <summary>
        /// SignatureConstruct covers similar settings under different names (Password, X, Y,
        /// ISSignImage, Visible), so a rename on one side doesn't carry over to the other.
        /// </summary>
        public string RSignFile { get; set; }
        public string CertPassword { get; set; }
        public SignatureType SignatureType { get; set; }
        public string RSignReason { get; set; }
        public string RSignLocation { get; set; }
        public string RSignContact { get; set; }
        public bool IsVisible { get; set; }
        public bool IsSetImage { get; set; }
        public string RSignImage { get; set; }
        public string RLeftMargin { get; set; }
        public string RCenterMargin { get; set; }
        public string RWidth { get; set; }
        public string RHeight { get; set; }
        public string RPage { get; set; }
    }

    public class ClearSignatureBinder : SessionBinder
    {
        /// <summary>
        /// RemoveSignature starts at SingleSignature.
        /// </summary>
        public RemoveSignature RemoveSignature { get; set; }
        public string RSignName { get; set; }
    }

    public class AddAttachmentBinder : SessionBinder
    {
        public string RFileName { get; set; }
        public string Description { get; set; }
    }

    public class DeleteAttachmentBinder : SessionBinder
    {
        public AttachmentType AttachmentType { get; set; }
        public string RFileName { get; set; }
    }

    public class ExtractAttachmentBinder : SessionBinder
    {
        public AttachmentType AttachmentType { get; set; }
        /// <summary>
        /// FileName and RFileName are separate properties; AttachmentType starts at FileName.
        /// </summary>
        public string FileName { get; set; }
        public string RFileName { get; set; }
        public string RDestination { get; set; }
    }

    public class GetAttachmentInfoBinder : SessionReaderBinder
    {
        public string RDataset { get; set; }
    }

    public class AddAnnotationBinder : AnnotationBinder
    {
        /// <summary>
        /// Position, size and opacity are all text here, as in AnnotationConstruct; AnnotationType
        /// starts at Text.
        /// </summary>
        public Annotation AnnotationType { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string RPageNo { get; set; }
        public string RLeft { get; set; }
        public string RBottom { get; set; }
        public string RWidth { get; set; }
        public string RHeight { get; set; }
        public string Font { get; set; }
        public string RSize { get; set; }
        public string ROpacity { get; set; }
        public string ColorForeground { get; set; }
    }

    public class DeleteAnnotationBinder : AnnotationBinder
    {
        public Annotation AnnotationType { get; set; }
        public RemoveAnnotations RemoveAnnotationType { get; set; }
        public string RAnnotationTitle { get; set; }
        public PageType PageType { get; set; }
        public string RPageNo { get; set; }
    }

    public class ListAnnotationsBinder : SessionReaderBinder
    {
        public PageType PageType { get; set; }
        public string PageNo { get; set; }
        public string Dataset { get; set; }
    }
}

namespace BelveNex.Plugins.File.Constructs
{
    /// <summary>
    /// Holds one PDF path, where CreateSessionBinder has both RExistingPDF and RNewPDF, with
    /// PDFSessionType beside it.
    /// </summary>
    public class PDFConfigContruct
    {
        public PDFSessionType PDFSessionType { get; set; }
        public string PDF { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// The end-session counterpart: the full PDFEndSessionSave enum plus one PDF path.
    /// </summary>
    public class PDFClosingContruct
    {
        public PDFEndSessionSave PDFEndSessionSave { get; set; }
        public string PDF { get; set; }
    }

    public class CreatePDFConstruct
    {
        public ConvertFrom ConvertFrom { get; set; }
        public string Text { get; set; }
        public string Source { get; set; }
        public string Destination { get; set; }
        public bool IsSetFont { get; set; }
        public string Font { get; set; }
        public string Size { get; set; }
        public string ColorForgroundFont { get; set; }
        public string ColorBackgroundFont { get; set; }
        public string Left { get; set; }
        public string Top { get; set; }
        public string Right { get; set; }
        public string Bottom { get; set; }
    }

    public class EncryptionConstruct
    {
        public string OpenPassword { get; set; }
        public EncryptionLevel EncryptionLevel { get; set; }
        public bool IsSetPermission { get; set; }
        public string PermissionPassword { get; set; }
        public bool PrintAllow { get; set; }
        public bool ChangeAllow { get; set; }
        public bool CopyAllow { get; set; }
    }

    public class AcroFormContruct
    {
        /// <summary>
        /// Both lists and PageNo start empty, not null.
        /// </summary>
        public List<string> FieldNames { get; set; } = new List<string>();
        public List<string> FieldValues { get; set; } = new List<string>();
        public AcroFormFileds AcroFormFileds { get; set; }
        public string FieldName { get; set; }
        public PageType PageType { get; set; }
        /// <summary>
        /// Pages are ints here, while the binders hold them as text.
        /// </summary>
        public List<int> PageNo { get; set; } = new List<int>();
    }

    public class HeaderFooterContruct
    {
        public HeaderFooter HeaderFooter { get; set; }
        public HeaderFooterType HFType { get; set; }
        public string HeaderText { get; set; }
        public string Font { get; set; }
        public string Size { get; set; }
        public string ColorForground { get; set; }
        public string ColorBackground { get; set; }
        public string CenterMargin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public string ImageFile { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public string BottomMargin { get; set; }
    }

    public class SignatureConstruct
    {
        public string SignFile { get; set; }
        public SignatureType SignatureType { get; set; }
        public string Password { get; set; }
        public string SignContact { get; set; }
        public string SignLocation { get; set; }
        public string SignReason { get; set; }
        public bool ISSignImage { get; set; }
        public string SignImage { get; set; }
        public string X { get; set; }
        public string Y { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public string Page { get; set; }
        public bool Visible { get; set; }
    }

    public class ExtractConstruct
    {
        public ExtractPDF ExtractPDF { get; set; }
        public PageType PageType { get; set; }
        /// <summary>
        /// Starts empty; PageType, also present, starts at All.
        /// </summary>
        public List<int> pageInt { get; set; } = new List<int>();
        public string ResultVariable { get; set; }
        public ImageFormate ImageFormate { get; set; }
        public string PDFDestinationExtract { get; set; }
    }

    /// <summary>Split and Insert: where pages go, or come from.</summary>
    public class SplitContruct
    {
        public string Destination { get; set; }
        public SplitType SplitType { get; set; }
        public string Page { get; set; }
        public string Source { get; set; }
        public string Password { get; set; }
        public PageType PageType { get; set; }
        /// <summary>
        /// Starts empty, like every List&lt;int&gt; page field in these constructs.
        /// </summary>
        public List<int> PageNo { get; set; } = new List<int>();
    }

    public class ReplaceTextConstruct
    {
        public string SearchText { get; set; }
        public string ReplaceText { get; set; }
        public bool Regex { get; set; }
        public Occurance Occurance { get; set; }
        public bool IsSetFont { get; set; }
        public string Font { get; set; }
        public string Size { get; set; }
        public string ColorForground { get; set; }
        public string ColorBackground { get; set; }
        public PageType PageType { get; set; }
        public List<int> pageInt { get; set; } = new List<int>();
    }

    public class StampContruct
    {
        public StampType StampType { get; set; }
        public string StampText { get; set; }
        public string Font { get; set; }
        public string Size { get; set; }
        public string ColorForground { get; set; }
        public string ColorBackground { get; set; }
        public string Rotate { get; set; }
        public string Top { get; set; }
        public string Left { get; set; }
        public bool Background { get; set; }
        public PageType PageType { get; set; }
        public List<int> pageInt { get; set; } = new List<int>();
        public string ImageFile { get; set; }
        public string Height { get; set; }
        public string Width { get; set; }
        public string PDFFile { get; set; }
        /// <summary>
        /// Numeric values such as Rotate, Top, Left, Height and Width are kept as strings, as in
        /// the binder.
        /// </summary>
        public string PageIndex { get; set; }
    }

    public class AnnotationConstruct
    {
        public Annotation AnnotationType { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string PageNo { get; set; }
        public string Left { get; set; }
        public string Bottom { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public string Font { get; set; }
        public string Size { get; set; }
        public string Opacity { get; set; }
        public string ForegroundColor { get; set; }
    }

    public class ListAnnotationsConstruct
    {
        public PageType PageType { get; set; }
        /// <summary>
        /// PageNumbers starts empty; ListAnnotationsBinder holds its pages as the string PageNo.
        /// </summary>
        public List<int> PageNumbers { get; set; } = new List<int>();
    }
}

namespace BelveNex.Plugins.File.Binders.Syncronization
{
    // The PDF steps import this namespace; nothing in it is used there.
}

namespace BelveNex.Plugins.File.Activities.FTPAction
{
    // The PDF steps import this namespace; nothing in it is used there.
}

namespace BelveNex.Plugins.File.Activities.MetafileAction
{
    // The PDF steps import this namespace; nothing in it is used there.
}

namespace BelveNex.Plugins.File.FTP
{
    // The PDF steps import this namespace; nothing in it is used there.
}

namespace BelveNex.Plugins.File.Metafile
{
    // The PDF steps import this namespace; nothing in it is used there.
}

namespace BelveNex.Plugins.Resources
{
    // The engine's resource namespace; DeleteAnnotation imports it and uses nothing from it.
}

namespace BelveNex.Resources.Plugins.Utilities
{
    // The engine's shared resource namespace; AddHeaderFooter and AddSignature import it and use nothing from it.
}
