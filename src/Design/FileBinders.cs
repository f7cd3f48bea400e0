/*
 * Settings classes for the file steps: each binder is a set of properties with no logic.
 * FilterBinder carries the exclude, date and attribute filter shared by the steps that walk files
 * and folders. FileTransferBinder adds source, destination and overwrite flags on top of that for
 * Copy, Move, Rename and Base64 encoding. Steps that work on one named file, such as checksum,
 * split or read, derive straight from ActivityBinder and have no filter.
 */
using BelveNex.Core;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Events;
using BelveNex.Utilities.v10.Checksum;

namespace BelveNex.Plugins.File.Binders.File
{
    /// <summary>A date and time as the step's expression gave it, in the current culture.</summary>
    public class DateTimeBinder
    {
        /// <summary>
        /// Nothing here parses or checks the text, so a null or malformed expression stays as it
        /// is.
        /// </summary>
        public string DateTimeExpression { get; set; }
    }

    /// <summary>Attribute rules of a filter; they apply only when AttributeFilter is not empty.</summary>
    public class AttributesBinder
    {
        public string AttributeFilter { get; set; }
        /// <summary>
        /// Each rule starts at Any, the enum's zero member, so a fresh AttributesBinder restricts
        /// nothing.
        /// </summary>
        public AttributeState ReadOnly { get; set; }
        public AttributeState Archive { get; set; }
        public AttributeState System { get; set; }
        public AttributeState Hidden { get; set; }
        public AttributeState Compression { get; set; }
        public AttributeState Encryption { get; set; }
    }

    /// <summary>The filter block shared by the steps that list files and folders.</summary>
    public abstract class FilterBinder : ActivityBinder
    {
        public string ExcludeMask { get; set; }
        public bool ExcludeRegularExpression { get; set; }
        public bool HasIfOlderThan { get; set; }
        /// <summary>
        /// IfOlderThan, IfNewerThan and AttributesBinder are created with the binder, so reading
        /// their members needs no null check unless code assigns null; HasIfOlderThan and
        /// HasIfNewerThan are separate flags beside them.
        /// </summary>
        public DateTimeBinder IfOlderThan { get; set; } = new DateTimeBinder();
        public bool HasIfNewerThan { get; set; }
        public DateTimeBinder IfNewerThan { get; set; } = new DateTimeBinder();
        public bool IncludeSubFolders { get; set; }
        public bool MatchCase { get; set; }
        public AttributesBinder AttributesBinder { get; set; } = new AttributesBinder();
    }

    /// <summary>Source, destination and overwrite rules of the steps that copy files to a new place.</summary>
    public abstract class FileTransferBinder : FilterBinder
    {
        /// <summary>
        /// Starts at File (0), the value that FilesByFile and Single also name, so a new transfer
        /// binder stays in file mode until it is set to Folder.
        /// </summary>
        public FileModeOperation FileMode { get; set; }
        public string RSource { get; set; }
        public string RDestination { get; set; }
        public string ResultDataset { get; set; }
        public bool PreserveFolderStructure { get; set; }
        public bool ResetArchiveFlag { get; set; }
        public bool MergeIfFolderExist { get; set; }
        public bool OnlyFolderStructure { get; set; }
        /// <summary>
        /// The overwrite flags are independent bools, all false on a new binder.
        /// </summary>
        public bool OverwriteIfExist { get; set; }
        public bool OverwriteIfAtDestination { get; set; }
        public bool OverwriteNewer { get; set; }
        public bool OverwriteReadOnly { get; set; }
        public bool OverwriteHidden { get; set; }
    }

    /// <summary>
    /// Copy, Move and Rename add no members; the binder type alone separates them.
    /// </summary>
    public class CopyBinder : FileTransferBinder { }

    public class MoveBinder : FileTransferBinder { }

    public class RenameBinder : FileTransferBinder { }

    public class FileEncodingBase64Binder : FileTransferBinder
    {
        /// <summary>
        /// Source and Destination sit beside the inherited RSource and RDestination as separate
        /// properties; nothing here copies one pair into the other.
        /// </summary>
        public string Source { get; set; }
        public string Destination { get; set; }
        public Base64Encoding Base64Encoding { get; set; }
        public EncodingAction Action { get; set; }
    }

    /// <summary>
    /// Derives from FilterBinder, not FileTransferBinder, so it has no destination or overwrite
    /// flags.
    /// </summary>
    public class DeleteBinder : FilterBinder
    {
        public FileModeOperation FileMode { get; set; }
        public string RSource { get; set; }
        public string ResultDataset { get; set; }
        public bool Recycle { get; set; }
    }

    public class SetAttributesBinder : FilterBinder
    {
        public FileModeOperation FileMode { get; set; }
        public string RSource { get; set; }
        /// <summary>
        /// A property of its own, distinct from AttributesBinder.AttributeFilter on the inherited
        /// filter block.
        /// </summary>
        public string AttributeFilter { get; set; }
        /// <summary>
        /// Starts at ApplyToFolder (0).
        /// </summary>
        public FolderApplyType ApplyType { get; set; }
        public string ResultDataset { get; set; }
    }

    public class TouchBinder : FilterBinder
    {
        public FileModeOperation FileMode { get; set; }
        public string RSource { get; set; }
        public ReadOnlyOptions ReadOnlyOption { get; set; }
        public TouchFileTypes TouchType { get; set; }
        public bool RHasTouchDateTime { get; set; }
        /// <summary>
        /// Each of the three times has its own Has flag, all false by default; the DateTimeBinder
        /// objects exist either way.
        /// </summary>
        public bool HasCreationTime { get; set; }
        public DateTimeBinder CreationTime { get; set; } = new DateTimeBinder();
        public bool HasLastAccessedTime { get; set; }
        public DateTimeBinder LastAccessedTime { get; set; } = new DateTimeBinder();
        public bool HasLastWriteTime { get; set; }
        public DateTimeBinder LastWriteTime { get; set; } = new DateTimeBinder();
    }

    public class GetBinder : FilterBinder
    {
        public string RSource { get; set; }
        public FilePropertyType FileProperty { get; set; }
        public string ResultVariable { get; set; }
        public string ResultDataset { get; set; }
        public GetInfoType InfoType { get; set; }
        public bool CalculateSize { get; set; }
        public string VolumeName { get; set; }
        public VolumeInformation VolumeInfo { get; set; }
    }

    public class GetFileMetadataBinder : FilterBinder
    {
        public string RFile { get; set; }
        public string RResultDataset { get; set; }
    }

    public class ConcatenateFileBinder : FilterBinder
    {
        public string RFileA { get; set; }
        /// <summary>
        /// FileB and RFileB are two separate properties; RFileA has no plain counterpart.
        /// </summary>
        public string FileB { get; set; }
        public string RFileB { get; set; }
        public string RConcatenatedFile { get; set; }
        /// <summary>
        /// Typed as EncodingType (UTF8, ASCII), while LoopFileContent, ReadFromFile and WriteToFile
        /// use FileEncodingType; the member order matches, so casts between them keep the meaning.
        /// </summary>
        public EncodingType FileEncoding { get; set; }
        public bool OverwriteFile { get; set; }
    }

    public class WaitForFileBinder : FilterBinder
    {
        public string File { get; set; }
        public WaitForFileMode Mode { get; set; }
        public string ResultVariable { get; set; }
        public string ResultDataset { get; set; }
        public bool InUse { get; set; }
    }

    public class LoopFilesBinder : FilterBinder
    {
        public string Folder { get; set; }
        public string RFolder { get; set; }
        public bool OnlyFileName { get; set; }
        /// <summary>
        /// Sorting starts at NoSort, SortOn at Name and Mode at Files.
        /// </summary>
        public LoopSort Sorting { get; set; }
        public SortOn SortOn { get; set; }
        public Mode Mode { get; set; }
        public string ResultVariable { get; set; }
        public string ResultDataset { get; set; }
    }

    public class LoopFileContentBinder : ActivityBinder
    {
        public string File { get; set; }
        /// <summary>
        /// Starts at Newline; Delimiters puts Comma at 1, whereas CSVDelimiters puts it at 0, so
        /// the two enums don't line up by number.
        /// </summary>
        public Delimiters Delimiter { get; set; }
        public string CustomDelimiter { get; set; }
        public FileEncodingType Encoding { get; set; }
        public string ResultVariable { get; set; }
    }

    public class CSVToDatasetBinder : ActivityBinder
    {
        public string RSource { get; set; }
        public string RDataset { get; set; }
        public bool IsRowHeader { get; set; }
        public CSVDelimiters Delimiter { get; set; }
        public string CustomDelimiter { get; set; }
    }

    public class DatasetToCSVBinder : ActivityBinder
    {
        public string RSource { get; set; }
        public string RDataset { get; set; }
        public bool IsRowHeader { get; set; }
        public bool FileExist { get; set; }
        public CSVDelimiters Delimiter { get; set; }
        public string CustomDelimiter { get; set; }
    }

    public class CalculateFileChecksumBinder : ActivityBinder
    {
        public string RFile { get; set; }
        public string RResultVariable { get; set; }
        public CheckSumType ChecksumAlgorithm { get; set; }
    }

    public class ChangeFolderBinder : ActivityBinder
    {
        public string RFolder { get; set; }
    }

    public class CreateFolderBinder : ActivityBinder
    {
        public string RFolder { get; set; }
    }

    public class IfCompareFilesBinder : ActivityBinder
    {
        public string FileA { get; set; }
        public string FileB { get; set; }
        public FileCompareType CompareType { get; set; }
        /// <summary>
        /// Typed as ChecksumTypes from BelveNex.Utilities.v10.Checksum, not the plug-in's own
        /// CheckSumType enum that CalculateFileChecksumBinder uses.
        /// </summary>
        public ChecksumTypes CheckSumType { get; set; }
    }

    public class JoinFileBinder : ActivityBinder
    {
        public string RFile { get; set; }
        public string Destination { get; set; }
        public bool bOverwrite { get; set; }
        public bool bAllFilePiecesMustExit { get; set; }
        public bool bRecycleFilePieces { get; set; }
    }

    public class SplitFileBinder : ActivityBinder
    {
        public string RFile { get; set; }
        public string RDestination { get; set; }
        public string RSize { get; set; }
        public FileSplitPieceSizeType PieceSize { get; set; }
        /// <summary>
        /// ByteType is the BelveNex.Core enum and starts at Bytes; PieceSize starts at Custom, and
        /// the size itself is held as the string RSize.
        /// </summary>
        public ByteType ByteType { get; set; }
    }

    public class ReadFromFileBinder : ActivityBinder
    {
        public string RFile { get; set; }
        public FileEncodingType EncodingType { get; set; }
        /// <summary>
        /// A position kept as text, like every other value in this binder that isn't a flag or an
        /// enum.
        /// </summary>
        public string ReadFromPosition { get; set; }
        /// <summary>
        /// Four flags (ReplaceNull, ReplaceEOT, ReplaceBackspace, ReplaceNP) stand beside four
        /// strings (Replace, EOT, Backspace, NP); AsciiConstants holds the codes 0, 4, 8 and 12 for
        /// NUL, EOT, BS and FF.
        /// </summary>
        public bool ReplaceNull { get; set; }
        public bool ReplaceEOT { get; set; }
        public bool ReplaceBackspace { get; set; }
        public bool ReplaceNP { get; set; }
        public string Replace { get; set; }
        public string EOT { get; set; }
        public string Backspace { get; set; }
        public string NP { get; set; }
        public string RResultVariable { get; set; }
        public string BytesVariable { get; set; }
        public string NewPositionVariable { get; set; }
    }

    public class WriteToFileBinder : ActivityBinder
    {
        public string RFile { get; set; }
        public FileEncodingType EncodingType { get; set; }
        public string DataToWrite { get; set; }
        /// <summary>
        /// Starts at Append (0).
        /// </summary>
        public FileModifyType FileModify { get; set; }
        /// <summary>
        /// Has the same four strings as ReadFromFileBinder but none of its Replace flags.
        /// </summary>
        public string Replace { get; set; }
        public string EOT { get; set; }
        public string Backspace { get; set; }
        public string NP { get; set; }
        public string ResultVariable { get; set; }
    }

    /// <summary>
    /// Derives from ActivityBinder, so it declares its own masks and IncludeSubFolders instead of
    /// using FilterBinder's.
    /// </summary>
    public class SynchronizeFoldersBinder : ActivityBinder
    {
        public string RFolder1 { get; set; }
        public string RFolder2 { get; set; }
        /// <summary>
        /// Starts at TwoWay.
        /// </summary>
        public SynchronizationType SyncType { get; set; }
        public bool ExactCopy { get; set; }
        public string IncludeMask { get; set; }
        public string ExcludeMask { get; set; }
        public bool IncludeSubFolders { get; set; }
        public bool IncludeReadOnly { get; set; }
        public string ResultDataset { get; set; }
    }
}

namespace BelveNex.Plugins.File.Binders
{
    using BelveNex.Plugins.File.Actions;
    using BelveNex.Plugins.File.Binders.File;

    /// <summary>
    /// Declared in BelveNex.Plugins.File.Binders rather than Binders.File, yet still a
    /// FilterBinder; File and RFile are separate properties, and Mode starts at NONE.
    /// </summary>
    public class IfFileExistsBinder : FilterBinder
    {
        public string File { get; set; }
        public string RFile { get; set; }
        public FileExistMode Mode { get; set; }
        public string ResultDataset { get; set; }
    }

    public class IfFolderExistsBinder : FilterBinder
    {
        public string Folder { get; set; }
        public string RFolder { get; set; }
        /// <summary>
        /// Starts at YES, the enum's zero member.
        /// </summary>
        public FolderExistMode Mode { get; set; }
    }
}

namespace BelveNex.Plugins.File.Required
{
    // DatasetToCSV imports this namespace; nothing in it is needed there.
}
