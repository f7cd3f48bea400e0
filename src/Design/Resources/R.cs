namespace BelveNex.Resources.Plugins.File
{
    /// <summary>
    /// The plug-in's log and error texts. Names ending in _f are formats whose arguments their callers pass.
    /// </summary>
    public static class R
    {
        public const string CompStart = "Compression starts..";
        public const string CompEnd = "Compression completed..";
        public const string ActivityRunningCSV2Dataset = "Converting CSV file {0} into dataset {1}";
        public const string ActivityRunningCalculateFileChecksum = "Calculating {1} checksum of {0} into variable {2}";
        public const string ActivityRunningConcatenateFiles = "Concatenating files into {0}";
        public const string ActivityRunningCreateFolder = "Creating folder {0}";
        public const string ActivityRunningCreateFolderAlreadyExist = "Folder {0} already exists";
        public const string ActivityRunningCurrentFolder = "Current folder is {0}";
        public const string ActivityRunningDatasetToCSV = "Writing dataset {0} to CSV file {1}";
        public const string ActivityRunningDeleteFile = "Deleting file {0}";
        public const string ActivityRunningDeleteFolder = "Deleting folder {0}";
        public const string ActivityRunningFileCopy = "Copying file {0} to {1}";
        public const string ActivityRunningFileDecodeFileAction = "Decoding {0} from Base64 ({1}) to {2}";
        public const string ActivityRunningFileEncodeFileAction = "Encoding {0} to Base64 ({1}) into {2}";
        public const string ActivityRunningFileGetVolumeInfo = "Getting {1} of volume {0} into variable {2}";
        public const string ActivityRunningFileGetVolumeInfoAllVolumes = "Getting information of all volumes into dataset {0}";
        public const string ActivityRunningFileMove = "Moving file {0} to {1}";
        public const string ActivityRunningFilePieceDoesNotExist = "File piece {0}.{1} does not exist";
        public const string ActivityRunningFileRename = "Renaming file {0} to {1}";
        public const string ActivityRunningFolderCopy = "Copying folder {0} to {1}";
        public const string ActivityRunningFolderMove = "Moving folder {0} to {1}";
        public const string ActivityRunningFolderRename = "Renaming folder {0} to {1}";
        public const string ActivityRunningGetFileMetadata = "Getting metadata of {0} into dataset {1}";
        public const string ActivityRunningGetInfoDataset = "Getting information of {0} into dataset {1}";
        public const string ActivityRunningGetInfoResultVariable = "Getting information of {0} into variable {1}";
        public const string ActivityRunningIfCompareFiles = "Comparing files {0} and {1}";
        public const string ActivityRunningIfFileExists = "Checking file {0} (mode {1})";
        public const string ActivityRunningIfFolderExists = "Checking folder {0} (mode {1})";
        public const string ActivityRunningJoinFile = "Joining pieces of {0} into {1}";
        public const string ActivityRunningJoinFileSuccess = "File pieces joined successfully";
        public const string ActivityRunningReadFromFile = "Reading from file {0}";
        public const string ActivityRunningSetCurrentFolder = "Setting current folder to {0}";
        public const string ActivityRunningSetFileAttribute = "Setting attributes of file {0}";
        public const string ActivityRunningSetFolderAttribute = "Setting attributes of folder {0}";
        public const string ActivityRunningSplitFile = "Splitting {0} ({1}) into {2}, piece size {3}";
        public const string ActivityRunningSplitFileIsDone = "File split completed";
        public const string ActivityRunningSyncFolders = "Synchronizing folders {0} and {1}";
        public const string ActivityRunningTouch = "Touching {0}";
        public const string ActivityRunningTouchFile = "Touching file(s) {0}";
        public const string ActivityRunningTouchFileReadOnly = "File {0} is read-only; ignored";
        public const string ActivityRunningTouchFolder = "Touching folder(s) {0}";
        public const string ActivityRunningTouchFolderReadOnly = "Folder {0} is read-only; ignored";
        public const string ActivityRunningWaitForFile = "Waiting for file {0}";
        public const string ActivityRunningWriteToFile = "Writing to file {0}";
        public const string ActivityRunningWriteToFileCreateDirectory = "Creating folder {0}";
        public const string DsDestinationColumn = "Destination";
        public const string DsDirectoryColumn = "IsDirectory";
        public const string DsErrorColumn = "Error";
        public const string DsIsDirectoryColumn = "IsDirectory";
        public const string DsMessageColumn = "Message";
        public const string DsResultColumn = "Result";
        public const string DsScourceColumn = "Source";
        public const string DsSourceDateColumn = "SourceDate";
        public const string DsSourceSizeColumn = "SourceSize";
        public const string ErrorCSVtoDataset_f = "Could not convert CSV to dataset: {0}";
        public const string ErrorCouldNotLocateFolder_f = "Could not locate folder {0}";
        public const string ErrorCouldNotOpenFile = "Could not open/read the file";
        public const string ErrorFileAlreadyExist_f = "File {0} already exists";
        public const string ErrorFileIsHidden_f = "File {0} is hidden";
        public const string ErrorFileIsNewerThanSource_f = "File {0} is newer than (or same age as) the source";
        public const string ErrorFileIsReadOnly_f = "File {0} is read-only";
        public const string ErrorFileNotExistAtDestination_f = "File {0} does not exist at destination";
        public const string ErrorFileNotExist_f = "File {0} does not exist";
        public const string ErrorFileSystemFailed_f = "File system operation failed: {0}";
        public const string ErrorFolderAlreadyExist_f = "Folder {0} already exists";
        public const string ErrorFolderIsReadOnly_f = "Folder {0} is read-only";
        public const string ErrorFolderNotExist_f = "Folder {0} does not exist";
        public const string ErrorGetFileInfoNoFilesFound = "No files or folders found to get information from";
        public const string ErrorGetVolumeInfoVolumeDoesNotExist = "The volume does not exist";
        public const string ErrorHeaderHasNumeric = "CSV header row contains numeric (integer) values";
        public const string ErrorNoFilesFound = "No files found";
        public const string ErrorNoFoldersFound = "No folders found";
        public const string ErrorSplitFilePieceSizeIsOverFileSize = "Piece size is greater than or equal to the file size";
        public const string ErrorSplitFilePieceSozeBelowMinimum = "Piece size is below the minimum (4096 bytes)";
        public const string ErrorTouchNoFiles = "No files found to touch";
        public const string ErrorTouchNoFolders = "No folders found to touch";
        public const string FileExist_f = "File {0} already exists";
        public const string LogCreateDirectory = "Creating directory {0}";
        public const string LogFileIsSynced = "File {0} is already synchronized";
        public const string LoopingFileContents = "Looping through contents of {0} split by {1}";
        public const string LoopingFiles = "Looping through files in {0}";
        public const string SortingItems = "Sorting items";
        public const string SpanFilemssing_F = "File piece {0} is missing";
    }
}
