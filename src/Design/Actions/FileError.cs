/*
 * Fixed integer result codes for the file steps, kept as constants in one static class so a step
 * can assign one straight into FileConstruct.Result, which is an int. Zero means success under
 * three names, and the remaining codes run from 1 to 66 with no gaps or repeats. PDFError in the
 * PDF design numbers its members from 100, so its codes and these never share a value.
 */
namespace BelveNex.Plugins.File.Actions
{
    /// <summary>
    /// The plug-in's error and result codes. Ints, not an enum: steps store them in FileConstruct.Result
    /// as they are. NoError, Ok and Success are 0; every other code differs from them.
    /// </summary>
    public static class FileError
    {
        /// <summary>
        /// Three names for the same zero: a Result test against NoError, Ok or Success gives the
        /// same answer, and a new FileConstruct, whose Result starts at 0, already reads as
        /// success.
        /// </summary>
        public const int NoError = 0;
        public const int Ok = 0;
        public const int Success = 0;
        public const int AccessDenied = 1;
        public const int AccessDeniedInSourceOrDestination = 2;
        public const int AffectedDirectoryNotFound = 3;
        public const int CSVToDataset_HeaderTypeError = 4;
        public const int CSVToDataset_InvalidContents = 5;
        public const int CannotOverwriteNewFile = 6;
        public const int CouldNotLocateFolder = 7;
        public const int DescribedError = 8;
        public const int DirectoryDelete = 9;
        public const int DirectoryDoesNotExist = 10;
        public const int DirectoryListAvailable = 11;
        public const int ErrorAccessDenied2 = 12;
        public const int ErrorCouldNotOpenFile = 13;
        public const int ErrorFileAlreadyExist = 14;
        public const int ErrorFileIsReadOnly = 15;
        public const int ErrorFileNotExist = 16;
        public const int ErrorFileSystemFailed = 17;
        public const int ErrorFolderIsReadOnly = 18;
        public const int ErrorFolderNotExist = 19;
        /// <summary>
        /// Similar names carry separate values: ErrorNoFilesFound is 20, ErrornofilesFound is 28
        /// and NoFilesFound is 59, so a check for one doesn't match the others; the same holds for
        /// pairs like FileNotExist (45) and ErrorFileNotExist (16).
        /// </summary>
        public const int ErrorNoFilesFound = 20;
        public const int ErrorNoFoldersFound = 21;
        public const int ErrorSplitFilePieceSizeIsOverFileSize = 22;
        public const int ErrorSplitFilePieceSozeBelowMinimum = 23;
        public const int ErrorSystemFail = 24;
        public const int ErrorTooManyOperation = 25;
        public const int ErrorTouchNoFiles = 26;
        public const int ErrorTouchNoFolders = 27;
        public const int ErrornofilesFound = 28;
        public const int FileAlreadyExist = 29;
        public const int FileCopy = 30;
        public const int FileDelete = 31;
        public const int FileDirectoryNotFound = 32;
        public const int FileExist = 33;
        public const int FileHidden = 34;
        public const int FileIfExist = 35;
        public const int FileIsHidden = 36;
        public const int FileIsNewer = 37;
        public const int FileIsNewerAtSource = 38;
        public const int FileIsReadOnly = 39;
        public const int FileListAvailable = 40;
        public const int FileMove = 41;
        public const int FileNameExist = 42;
        public const int FileNewer = 43;
        public const int FileNewerThanSource = 44;
        public const int FileNotExist = 45;
        public const int FileNotExistAtDestination = 46;
        public const int FileNotFound = 47;
        public const int FilePermissionFailed = 48;
        public const int FileReadOnly = 49;
        public const int FileSystemFailed = 50;
        public const int FileSystemFailure = 51;
        public const int FileSystemGetFailed = 52;
        public const int FolderAlreadyExist = 53;
        public const int FolderNotExist = 54;
        public const int GeneralError = 55;
        public const int LowPermission = 56;
        public const int NoDirectoriesFound = 57;
        public const int NoFileAtDestination = 58;
        public const int NoFilesFound = 59;
        public const int NoFoldersFound = 60;
        public const int OperationFailed = 61;
        public const int PathNotFound = 62;
        public const int SourceFolderDoesNotExist = 63;
        public const int Unknown = 64;
        /// <summary>
        /// ErrorPageNoNotValid is 65 here, while PDFError.ErrorPageNoNotValid is 113; the numbers
        /// are unrelated, so code that mixes the two sets must compare against the right one.
        /// </summary>
        public const int ErrorPageNoNotValid = 65;
        public const int PdfDestionationNotExist = 66;
    }
}
