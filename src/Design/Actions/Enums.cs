/*
 * Option enums for the plug-in's file steps, plus ByteType under BelveNex.Core and WaitForFileMode
 * under the Events namespace, which binders use as property types (SplitFileBinder.ByteType,
 * WaitForFileBinder.Mode). Members without an explicit value count up from 0 in declaration order.
 * A new binder property of any of these types starts at that 0 member, so inserting or reordering
 * members shifts both the numbers and the defaults.
 */
namespace BelveNex.Plugins.File.Actions
{
    /// <summary>File mode is one value under the names the steps test; folder mode is the other.</summary>
    public enum FileModeOperation
    {
        /// <summary>
        /// FilesByFile and Single are aliases of File, and All of Folder, so a test against any of
        /// the three names matches 0; Enum.ToString on a duplicated value may return any of its
        /// names, so don't rely on the text.
        /// </summary>
        File = 0,
        FilesByFile = File,
        Single = File,
        Folder = 1,
        All = Folder
    }

    /// <summary>An attribute rule of a filter: 0 = any, 1 = must be set, 2 = must be clear.</summary>
    public enum AttributeState
    {
        Any = 0,
        Set = 1,
        Clear = 2
    }

    /// <summary>
    /// Same member order as EncodingType, so a numeric cast between the two keeps the meaning (Utf8
    /// and UTF8 are both 3); Base64Encoding uses a different order, where 1 is ASCII, not Unicode.
    /// </summary>
    public enum FileEncodingType
    {
        Default,
        Unicode,
        BigEndianUnicode,
        Utf8,
        Ascii
    }

    public enum EncodingType
    {
        Default,
        Unicode,
        BigEndianUnicode,
        UTF8,
        ASCII
    }

    public enum Base64Encoding
    {
        Default,
        ASCII,
        Unicode,
        UTF32,
        UTF7,
        UTF8
    }

    public enum EncodingAction
    {
        Encode,
        Decode
    }

    public enum CSVDelimiters
    {
        Comma,
        Semicolon,
        Tab,
        Space,
        Custom
    }

    public enum Delimiters
    {
        Newline,
        Comma,
        SemiColon,
        Space,
        Tab,
        Custom
    }

    public enum CheckSumType
    {
        MD5,
        SHA1,
        SHA256,
        SHA384,
        SHA512
    }

    public enum FileCompareType
    {
        Size,
        CreatedOn,
        ModifiedOn,
        AccessedOn,
        Attributes,
        CheckSum
    }

    public enum FileExistMode
    {
        NONE,
        EXIST,
        ACCESSIBLE,
        INUSE
    }

    public enum FolderExistMode
    {
        YES,
        NO
    }

    public enum FilePropertyType
    {
        Fullname,
        Directory,
        Filename,
        Extension,
        Size,
        ReadOnly,
        CreationTime,
        AccessedTime,
        ModifiedTime,
        Attributes,
        IsDirectory
    }

    public enum GetInfoType
    {
        File,
        Folder,
        FileandFolder,
        Volume
    }

    public enum VolumeInformation
    {
        VolumeType,
        VolumeLabel,
        FileSystem,
        AvailableSpaceforUser,
        TotalAvailableSpace,
        TotalSizeofDrive,
        UsedSpace
    }

    public enum FileSplitPieceSizeType
    {
        Custom,
        OneFloppyDisk
    }

    public enum FileModifyType
    {
        Append,
        OverwriteFile
    }

    public enum FolderApplyType
    {
        ApplyToFolder,
        ApplyToAll
    }

    public enum SynchronizationType
    {
        TwoWay,
        Mirrored
    }

    public enum ReadOnlyOptions
    {
        Treat,
        Skip,
        Ignore
    }

    public enum TouchFileTypes
    {
        Absolute,
        Exact,
        Relative
    }

    public enum LoopSort
    {
        NoSort,
        Ascending,
        Descending
    }

    public enum SortOn
    {
        Name,
        Created,
        Modified,
        Size
    }

    public enum Mode
    {
        Files,
        FilesandFolders,
        OnlyFolders
    }

    /// <summary>
    /// The ASCII codes of NUL, EOT, BS and FF, held as ints.
    /// </summary>
    public static class AsciiConstants
    {
        public const int Ascii_NUL = 0;
        public const int Ascii_EOT = 4;
        public const int Ascii_BS = 8;
        public const int Ascii_FF = 12;
    }
}

namespace BelveNex.Core
{
    public enum ByteType
    {
        Bytes,
        KB,
        MB,
        GB
    }
}

namespace BelveNex.Plugins.File.Events
{
    public enum WaitForFileMode
    {
        WaitUntilCreated,
        WaitUntilAnyCreated,
        WaitUntilAllDeleted
    }
}
