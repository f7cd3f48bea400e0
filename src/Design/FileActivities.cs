/*
 * Declares one empty activity class per file step, each tied by its generic argument to the binder
 * that holds that step's settings. The classes add nothing of their own, so all behavior rests on
 * Activity<T> and the binder type. IfFileExistsBinder and IfFolderExistsBinder come from
 * BelveNex.Plugins.File.Binders; every other binder comes from Binders.File.
 */
using BelveNex.Plugins.File.Binders;
using BelveNex.Plugins.File.Binders.File;

namespace BelveNex.Plugins.File.Activities.File
{
    public class CalculateFileChecksumActivity : Activity<CalculateFileChecksumBinder> { }
    public class ChangeFolderActivity : Activity<ChangeFolderBinder> { }
    public class ConcatenateFileActivity : Activity<ConcatenateFileBinder> { }
    public class CopyActivity : Activity<CopyBinder> { }
    public class CreateFolderActivity : Activity<CreateFolderBinder> { }
    public class CSVToDatasetActivity : Activity<CSVToDatasetBinder> { }
    public class DatasetToCSVActivity : Activity<DatasetToCSVBinder> { }
    /// <summary>
    /// DeleteActivity and GetActivity share their names with classes in Activities.PDFAction; these
    /// take Binders.File.DeleteBinder and GetBinder, and only the namespace tells the pairs apart.
    /// </summary>
    public class DeleteActivity : Activity<DeleteBinder> { }
    public class FileEncodingBase64Activity : Activity<FileEncodingBase64Binder> { }
    public class GetActivity : Activity<GetBinder> { }
    /// <summary>
    /// GetFileMetaDataActivity is spelled with a capital D, while its binder is
    /// GetFileMetadataBinder.
    /// </summary>
    public class GetFileMetaDataActivity : Activity<GetFileMetadataBinder> { }
    public class IfCompareFilesActivity : Activity<IfCompareFilesBinder> { }
    public class IfFileExistsActivity : Activity<IfFileExistsBinder> { }
    public class IfFolderExistsActivity : Activity<IfFolderExistsBinder> { }
    public class JoinFileActivity : Activity<JoinFileBinder> { }
    public class LoopFileContentActivity : Activity<LoopFileContentBinder> { }
    public class LoopFilesActivity : Activity<LoopFilesBinder> { }
    public class MoveActivity : Activity<MoveBinder> { }
    public class ReadFromFileActivity : Activity<ReadFromFileBinder> { }
    public class RenameActivity : Activity<RenameBinder> { }
    public class SetAttributesActivity : Activity<SetAttributesBinder> { }
    public class SplitFileActivity : Activity<SplitFileBinder> { }
    public class SynchronizeFoldersActivity : Activity<SynchronizeFoldersBinder> { }
    public class TouchActivity : Activity<TouchBinder> { }
    public class WaitForFileActivity : Activity<WaitForFileBinder> { }
    public class WriteToFileActivity : Activity<WriteToFileBinder> { }
}
