/*
 * Encodes files to Base64 text or decodes them back, for single files or whole folder trees.
 * ExecuteStep first picks a text encoding from the binder. In Single mode it filters a file list
 * and runs each file through CheckFileOptions and ProcessFile. In All mode it lists the top-level
 * folders and lets ProcessAll recurse through each one, checking every file and subfolder on the
 * way. CheckFileOptions records a failure in the FileConstruct's Result, and callers process a
 * file only while Result is still Ok. Encoded output has one Base64 line per chunk of at most 1
 * MiB, which is the unit the decoder reads back line by line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Binders.File;
using BelveNex.Plugins.File.Constructs;
using BelveNex.Plugins.File.Runtime.Activities.File;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.File;
using BelveNex.Utilities.v11.Filter;
using ActivityException = BelveNex.Plugins.ActivityException;

namespace BelveNex.Plugins.Text.Runtime.Activities.Text
{
    /// <summary>
    /// The FileEncodingBase64Runtime class implements the activity behavior to encode file(s) to, or decode file(s) from, BASE64.
    /// </summary>
    [ActivityRuntime(Executes = typeof(BelveNex.Plugins.File.Activities.File.FileEncodingBase64Activity))]
    public class FileEncodingBase64Runtime : FileRuntime
    {
        /// <summary>
        /// The ExecuteStep method is called by the BelveNex runtime environment to execute the activity.
        /// </summary>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (FileEncodingBase64Binder)args.Binder;
            // Encoding.Default is kept when Base64Encoding matches no case. On encode, the chosen
            // encoding turns byte-valued chars into bytes before Base64. On decode, it turns
            // decoded bytes back into chars. So decoding with a different choice than the encode
            // used gives different bytes.
            var enc = System.Text.Encoding.Default;
            switch (binder.Base64Encoding)
            {
                case Base64Encoding.ASCII:
                    enc = new System.Text.ASCIIEncoding();break;
                case Base64Encoding.Unicode:
                    enc = new System.Text.UnicodeEncoding();break;
                case Base64Encoding.UTF32:
                    enc = new System.Text.UTF32Encoding();
                    break;
                case Base64Encoding.UTF7:
                    enc = new System.Text.UTF7Encoding();
                    break;
                case Base64Encoding.UTF8:
                    enc = new System.Text.UTF8Encoding();
                    break;
                default:
                    break;
            }
            var source = binder.RSource;
            var destination = binder.RDestination;

            var fileList = new List<string>();
            var folderList = new List<string>();

            int iTotalCount = 0;
            int iTotalCount2 = 0;
            Progress = 45;

            // File Mode logic
            if (binder.FileMode == FileModeOperation.Single)
            {
                // In Single mode, source and destination are resolved as file paths by the
                // inherited helpers. Each output name comes from GenerateOutputFileName, using the
                // source root, the file path and PreserveFolderStructure.
                source = GetInputSourcePath(source);
                destination = GetOutputDestinationPath(destination);
                fileList = GetFileList(source, binder);
                iTotalCount = fileList.Count;
                // An empty match is reported as ErrorNoFilesFound, and the loop below then has no
                // files to visit.
                if (iTotalCount == 0)
                {
                    Muffle(() => { throw new ActivityException(FileError.ErrorNoFilesFound, R.ErrorNoFilesFound); });
                }

                foreach (var filePath in fileList)
                {
                    try
                    {
                        // Abort process if aborted pressed
                        if (IsTaskAborting) 
                            throw new AmAbortException();

                        // Progress starts at 45 and each file adds 1 until it reaches 85. With 50
                        // files it reaches 85 after the 40th file and stays there until the final
                        // 90.
                        if (Progress < 85)
                        {
                            Progress++;
                        }

                        var fileConstruct = new FileConstruct();
                        fileConstruct.Result = FileError.Ok;
                        fileConstruct.IsDirectory = binder.FileMode == FileModeOperation.All;
                        fileConstruct.Source = filePath;
                        fileConstruct.Destination = GenerateOutputFileName(source, filePath, destination, binder.PreserveFolderStructure);

                        // Error check
                        CheckFileOptions(binder, fileConstruct);
                        if (System.IO.File.Exists(fileConstruct.Destination) && !binder.OverwriteIfExist)
                        {
                            Muffle(() => { throw new ActivityException(FileError.FileExist, R.FileExist_f, fileConstruct.Destination); });
                        }

                        // CheckFileOptions may already have set Result to a failure code. The file
                        // is encoded or decoded only while Result is still Ok.
                        if (fileConstruct.Result == FileError.Ok)
                        {
                            ProcessFile(enc, binder, fileConstruct);
                        }
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        // Access-denied and IO errors are both reported as ErrorAccessDenied2 with
                        // the system message. Because the try sits inside the loop, the next file
                        // is still tried whenever Muffle returns.
                        Muffle(() => { throw new ActivityException(FileError.ErrorAccessDenied2, ex.Message); });
                    }
                    catch (System.IO.IOException ex)
                    {
                        Muffle(() => { throw new ActivityException(FileError.ErrorAccessDenied2, ex.Message); });
                    }
                    catch (Exception ex) when (!(ex is BelveNexException || ex is AmAbortException))
                    {
                        // Any failure other than an access or IO error, an abort or an activity's
                        // own error, ends the whole step, even if Muffle would have let it continue.
                        throw new ActivityException(FileError.ErrorTooManyOperation, ex.Message);
                    }
                }
            }
            // All Mode logic
            else
            {
                // In All mode the paths are resolved as folders, and only folders directly under
                // source are listed. Deeper levels are reached through ProcessAll's recursion.
                source = GetInputSourceFolderPath(source);
                destination = GetOutputDestinationFolderPath(destination);
                folderList = GetOnlyFoldersList(source, binder);
                iTotalCount2 = folderList.Count;
                if (iTotalCount2 == 0)
                {
                    Muffle(() => { throw new ActivityException(FileError.ErrorNoFoldersFound, R.ErrorNoFoldersFound); });
                }

                // This loop has no try, so any exception that escapes ProcessAll ends the step
                // unchanged.
                foreach (var path in folderList)
                {
                    // Abort process if aborted pressed
                    if (IsTaskAborting) throw new AmAbortException();

                    if (Progress < 85)
                    {
                        Progress++;
                    }
                    var fileConstruct = new FileConstruct();
                    fileConstruct.Result = FileError.Ok;
                    fileConstruct.IsDirectory = true;
                    fileConstruct.Source = path;
                    fileConstruct.Destination = GenerateOutputFolderName(source, path, destination, true);

                    // As in the subfolder loop in ProcessAll, a folder whose option fails is
                    // skipped.
                    CheckFolderOptions(binder.MergeIfFolderExist, fileConstruct);
                    if (fileConstruct.Result == FileError.Ok)
                        ProcessAll(enc, fileConstruct, binder);
                }
            }
            Progress = 90;
        }

        /// <summary>
        /// Builds a FilterConstruct from the binder's exclude mask, regular expression, age limits
        /// and attribute settings. FileFilter then returns the matching file paths, matched
        /// case-insensitively, and includes subfolders when IncludeSubFolders is set.
        /// </summary>
        private List<string> GetFileList(string inputPath, FileEncodingBase64Binder binder)
        {
            var retLst = new List<string>();
            var f = new FilterConstruct();
            f.Source = inputPath;
            f.MatchCase = false;

            f.ExcludeMask = binder.ExcludeMask;
            f.RegularExpression = binder.ExcludeRegularExpression;
            f.IsOlder = binder.HasIfOlderThan;
            if (f.IsOlder)
                f.OlderDateTime = Convert.ToDateTime(binder.IfOlderThan.DateTimeExpression);
            f.IsNewer = binder.HasIfNewerThan;
            if (f.IsNewer)
                f.NewerDateTime = Convert.ToDateTime(binder.IfNewerThan.DateTimeExpression);
            f.SubFolder = binder.IncludeSubFolders;

            // Attribute flags are copied only when attribute filter text is present; otherwise
            // FilterConstruct keeps its own values for them.
            if (!string.IsNullOrEmpty(binder.AttributesBinder.AttributeFilter))
            {
                f.Readonly = (int)binder.AttributesBinder.ReadOnly;
                f.Archive = (int)binder.AttributesBinder.Archive;
                f.System = (int)binder.AttributesBinder.System;
                f.Hidden = (int)binder.AttributesBinder.Hidden;
                f.Compressed = (int)binder.AttributesBinder.Compression;
                f.Encrypted = (int)binder.AttributesBinder.Encryption;
            }

            var filter = new FileFilter();
            filter.StopExecution = false;
            retLst = filter.GetFileList(f);
            return retLst;
        }

        /// <summary>
        /// Tests the destination against the overwrite options in a fixed order. First, an existing
        /// file without OverwriteIfExist. Then, a missing file while OverwriteIfAtDestination is
        /// set. Then, a file not older than the source under OverwriteNewer. Last come the
        /// read-only and hidden checks. Each failure sets Result and Error before calling Muffle.
        /// The checks after a failure still run, so a later failure replaces Result; callers only
        /// test for Ok.
        /// </summary>
        private void CheckFileOptions(FileEncodingBase64Binder binder, FileConstruct fileConstruct)
        {
            // Already exist, cancel or overwrite
            bool isExist = System.IO.File.Exists(fileConstruct.Destination);
            if (!binder.OverwriteIfExist & isExist)
            {
                fileConstruct.Result = FileError.FileExist;
                fileConstruct.Error = string.Format(R.ErrorFileAlreadyExist_f, fileConstruct.Destination);
                Muffle(() => { throw new ActivityException(FileError.FileExist, fileConstruct.Error); });
            }
            else
            {
                // Does not exist at destination, cancel
                if (binder.OverwriteIfAtDestination && !isExist)
                {
                    fileConstruct.Result = FileError.FileNotExistAtDestination;
                    fileConstruct.Error = string.Format(R.ErrorFileNotExistAtDestination_f, fileConstruct.Destination);
                    Muffle(() => { throw new ActivityException(FileError.FileNotExistAtDestination, fileConstruct.Error); });
                }

                // Exist other properties
                if (isExist)
                {
                    if (binder.OverwriteNewer)
                    {
                        System.IO.FileInfo destFile = new System.IO.FileInfo(fileConstruct.Destination);
                        System.IO.FileInfo srcFile = new System.IO.FileInfo(fileConstruct.Source);

                        // The source must be strictly newer. A source written at 10:00 against a
                        // destination written at 10:05 compares negative, and equal times compare
                        // 0. Both cases are refused as CannotOverwriteNewFile.
                        int result = DateTime.Compare(srcFile.LastWriteTime, destFile.LastWriteTime);

                        if (result <= 0)
                        {
                            fileConstruct.Result = FileError.CannotOverwriteNewFile;
                            fileConstruct.Error = string.Format(R.ErrorFileIsNewerThanSource_f, fileConstruct.Destination);
                            Muffle(() => { throw new ActivityException(FileError.CannotOverwriteNewFile, fileConstruct.Error); });
                        }
                    }

                    // Remove the Read Only attribute and proceed
                    if (binder.OverwriteReadOnly)
                    {
                        // This runs even when an earlier check has already set a failure, so the
                        // destination's attribute can be changed for a file that is then skipped.
                        ToggleFileAttribute(fileConstruct.Destination, System.IO.FileAttributes.ReadOnly);
                    }
                    else
                    {
                        // Is readonly and cancel
                        if ((System.IO.File.GetAttributes(fileConstruct.Destination) & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                        {
                            fileConstruct.Result = FileError.FileIsReadOnly;
                            fileConstruct.Error = string.Format(R.ErrorFileIsReadOnly_f, fileConstruct.Destination);
                            Muffle(() => { throw new ActivityException(FileError.FileIsReadOnly, fileConstruct.Error); });
                        }
                    }

                    // Remove the Hidden attribute and proceed
                    if (binder.OverwriteHidden)
                    {
                        ToggleFileAttribute(fileConstruct.Destination, System.IO.FileAttributes.Hidden);
                    }
                    else
                    {
                        // Is hidden and cancel
                        if ((System.IO.File.GetAttributes(fileConstruct.Destination) & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden)
                        {
                            fileConstruct.Result = FileError.FileIsHidden;
                            fileConstruct.Error = string.Format(R.ErrorFileIsHidden_f, fileConstruct.Destination);
                            Muffle(() => { throw new ActivityException(FileError.FileIsHidden, fileConstruct.Error); });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same filter settings as GetFileList, but with SubFolder forced off and
        /// FileFilter.GetOnlyFoldersList. Only folders directly under inputPath come back. The
        /// catch rethrows any exception unchanged.
        /// </summary>
        private List<string> GetOnlyFoldersList(string inputPath, FileEncodingBase64Binder binder)
        {
            var retLst = new List<string>();
            try
            {
                var f = new FilterConstruct();
                f.Source = inputPath;
                f.MatchCase = false;

                f.ExcludeMask = binder.ExcludeMask;
                f.RegularExpression = binder.ExcludeRegularExpression;
                f.IsOlder = binder.HasIfOlderThan;
                if (f.IsOlder)
                {
                    f.OlderDateTime = Convert.ToDateTime(binder.IfOlderThan.DateTimeExpression);
                }
                f.IsNewer = binder.HasIfNewerThan;
                if (f.IsNewer)
                {
                    f.NewerDateTime = Convert.ToDateTime(binder.IfNewerThan.DateTimeExpression);
                }
                f.SubFolder = false;

                if (!string.IsNullOrEmpty(binder.AttributesBinder.AttributeFilter))
                {
                    f.Readonly = (int)binder.AttributesBinder.ReadOnly;
                    f.Archive = (int)binder.AttributesBinder.Archive;
                    f.System = (int)binder.AttributesBinder.System;
                    f.Hidden = (int)binder.AttributesBinder.Hidden;
                    f.Compressed = (int)binder.AttributesBinder.Compression;
                    f.Encrypted = (int)binder.AttributesBinder.Encryption;
                }

                var filter = new FileFilter();
                filter.StopExecution = false;
                retLst = filter.GetOnlyFoldersList(f);
            }
            catch
            {
                throw;
            }
            return retLst;
        }
        /// <summary>
        /// Handles one folder level. Each file is encoded or decoded into the destination folder,
        /// then each subfolder that passes CheckFolderOptions is recursed into. This mirrors the
        /// source tree one level at a time.
        /// </summary>
        private void ProcessAll(System.Text.Encoding enc, FileConstruct folderConstruct, FileEncodingBase64Binder binder)
        {
            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(folderConstruct.Source);
            System.IO.DirectoryInfo destination = new System.IO.DirectoryInfo(folderConstruct.Destination);
            // When source and destination have the same full path, compared case-insensitively (so
            // C:\Data and c:\DATA match), nothing in this folder or below it is processed.
            if (string.Equals(dir.FullName, destination.FullName, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            // The destination folder is created when missing, even if OnlyFolderStructure means no
            // files follow, so the folder layout is still reproduced.
            if (!System.IO.Directory.Exists(destination.FullName))
            {
                System.IO.Directory.CreateDirectory(destination.FullName);
            }

            if (!binder.OnlyFolderStructure)
            {
                // Only files directly in this folder are handled here, and each keeps its own name
                // under the destination.
                System.IO.FileInfo[] files = dir.GetFiles();
                foreach (System.IO.FileInfo file in files)
                {
                    // Abort process if aborted pressed
                    if (IsTaskAborting) throw new AmAbortException();

                    string temppath = System.IO.Path.Combine(destination.FullName, file.Name);
                    var fileConstruct = new FileConstruct();
                    fileConstruct.Result = FileError.Ok;
                    fileConstruct.IsDirectory = false;
                    fileConstruct.Source = file.FullName;
                    fileConstruct.Destination = temppath;

                    // CheckFileOptions runs outside the try below, so its exceptions go straight
                    // to the caller.
                    CheckFileOptions(binder, fileConstruct);

                    if (fileConstruct.Result == FileError.Ok)
                    {
                        try
                        {
                            // Only UnauthorizedAccessException is muffled per file. Any other
                            // exception, IO errors included, is rethrown and ends the whole folder
                            // walk.
                            ProcessFile(enc, binder, fileConstruct);
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            Muffle(() => { throw new ActivityException(FileError.ErrorAccessDenied2, ex.Message); });
                        }
                        catch
                        {
                            throw;
                        }
                    }
                }
            }

            // Process all the sub directories
            System.IO.DirectoryInfo[] dirs = dir.GetDirectories();
            foreach (System.IO.DirectoryInfo subdir in dirs)
            {
                var fileConstruct = new FileConstruct();
                fileConstruct.Result = FileError.Ok;
                fileConstruct.IsDirectory = true;
                fileConstruct.Source = subdir.FullName;
                fileConstruct.Destination = System.IO.Path.Combine(destination.FullName, subdir.Name);

                // Error check
                CheckFolderOptions(binder.MergeIfFolderExist, fileConstruct);

                if (fileConstruct.Result == FileError.Ok)
                {
                    // CreateSubdirectory returns the folder even when it already exists. Its full
                    // path becomes the destination for the recursive call, which descends as deep
                    // as the source tree goes.
                    System.IO.DirectoryInfo nextTargetSubDir = destination.CreateSubdirectory(subdir.Name);
                    fileConstruct.Destination = nextTargetSubDir.FullName;
                    ProcessAll(enc, fileConstruct, binder);
                }
            }
        }
        /// <summary>
        /// Writes one destination file from one source file in the direction set by Action; any
        /// value other than Decode encodes. FileMode.Create replaces an existing destination, which
        /// the caller has already run through CheckFileOptions.
        /// </summary>
        private void ProcessFile(System.Text.Encoding enc, FileEncodingBase64Binder binder, FileConstruct fileConstruct)
        {
            switch (binder.Action)
            {
                case EncodingAction.Decode:
                    Log(R.ActivityRunningFileDecodeFileAction, binder.Source, binder.Base64Encoding, binder.Destination);
                    using (var sr = new System.IO.StreamReader(fileConstruct.Source))
                    using (var fs = System.IO.File.Open(fileConstruct.Destination, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                    using (var bw = new System.IO.BinaryWriter(fs))
                    {
                        var line = string.Empty;
                        // Each line is decoded on its own, matching Encode's one line per chunk. A
                        // line that is not valid Base64 makes Convert.FromBase64String throw
                        // FormatException.
                        while ((line = sr.ReadLine()) != null)
                        {
                            var data = enc.GetChars(Convert.FromBase64String(line));
                            // Each decoded char is narrowed to a byte of the same value, for
                            // example 'A' (65) becomes byte 65. A char above 255 makes
                            // Convert.ToByte throw OverflowException.
                            byte[] output = data.Select(Convert.ToByte).ToArray();
                            bw.Write(output);
                        }
                    }
                    break;
                case EncodingAction.Encode:
                default:
                    Log(R.ActivityRunningFileEncodeFileAction, binder.Source, binder.Base64Encoding, binder.Destination);

                    using (var fsSource = new System.IO.FileStream(fileConstruct.Source, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        // The buffer is the smaller of the file size and 1 MiB. A 2.5 MiB file is
                        // read as 1048576, 1048576 and 524288 bytes, giving three output lines. An
                        // empty file gives a zero-size buffer, skips the loop and leaves an empty
                        // destination.
                        int totalBytes = (int)fsSource.Length;
                        int bufferSize = totalBytes < 1048576 ? totalBytes : 1048576;
                        var bytes = new byte[bufferSize];

                        var outputSource = System.IO.File.Open(fileConstruct.Destination, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                        // Disposing the StreamWriter also disposes outputSource, so the
                        // destination is flushed and closed when the loop ends.
                        using (var sw = new System.IO.StreamWriter(outputSource))
                            while (totalBytes > 0)
                            {
                                // Only the first read bytes of the buffer are used, so a short
                                // final read does not pick up leftover bytes from the previous
                                // chunk.
                                var read = fsSource.Read(bytes, 0, bufferSize);

                                // Each byte becomes the char with the same value, 0 to 255. The
                                // chosen encoding then turns those chars into the bytes that are
                                // Base64-encoded.
                                char[] data = bytes.Take(read).Select(Convert.ToChar).ToArray();
                                var enData = Convert.ToBase64String(enc.GetBytes(data));
                                sw.WriteLine(enData);
                                totalBytes -= read;
                            }
                    }
                    break;
            }

            // Reset the attributes to Archive file
            if (System.IO.File.Exists(fileConstruct.Destination) && binder.ResetArchiveFlag)
            {
                ToggleFileAttribute(fileConstruct.Destination, System.IO.FileAttributes.Archive);
            }
        }
    }
}
