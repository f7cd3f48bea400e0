/*
 * Concatenates text files matched by one or two source patterns into a single output file.
 * ExecuteStep refuses an existing output unless overwrite is set. It expands each source through
 * the inherited GetInputSourcePath and the private GetFileList, sorts each list separately and
 * appends B's files after A's. It then streams every file's characters into one writer using the
 * selected encoding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Activities.File;
using BelveNex.Plugins.File.Binders.File;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.File;
using BelveNex.Utilities.v10.Filter;

namespace BelveNex.Plugins.File.Runtime.Activities.File
{
    [ActivityRuntime(Executes = typeof(ConcatenateFileActivity))]
    public class ConcatenateFileRuntime : FileRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as ConcatenateFileBinder;
            var inputSourcePathA = binder.RFileA;
            var inputSourcePathB = binder.RFileB;
            var outputDestinationPath = binder.RConcatenatedFile;
            var encoding = binder.FileEncoding;
            var overwriteFile = binder.OverwriteFile;

            Log(R.ActivityRunningConcatenateFiles, outputDestinationPath);

            // This runs before any input is listed, so an existing output fails fast; with
            // overwrite set, the writer opened with append false truncates the file.
            if (!overwriteFile && System.IO.File.Exists(outputDestinationPath))
            {
                throw new ActivityException(FileError.FileAlreadyExist, string.Format(R.ErrorFileAlreadyExist_f, outputDestinationPath));
            }

            // Listing happens outside the try below, so a missing folder or a bad date expression
            // propagates unwrapped.
            var fileList = GetFileList(GetInputSourcePath(inputSourcePathA), binder);
            // Each list is sorted on its own with the default string comparer; for example, A
            // matching b.txt and a.txt plus B matching 0.txt yields a.txt, b.txt, 0.txt.
            fileList.Sort();

            var fileListB = new List<String>();
            // Source B is optional, and an empty value leaves fileListB empty.
            if (!string.IsNullOrEmpty(inputSourcePathB))
            {
                fileListB = GetFileList(GetInputSourcePath(inputSourcePathB), binder);
                fileListB.Sort();
            }

            var allFileList = new List<string>();
            foreach (var item in fileList)
            {
                var file = item;
                allFileList.Add(file);
            }
            foreach (var item in fileListB)
            {
                var file = item;
                allFileList.Add(file);
            }

            Progress = 60;

            // The empty check precedes creating the writer, so no output file is produced when
            // nothing matches.
            if (allFileList.Count == 0)
            {
                throw new ActivityException(FileError.NoFilesFound, R.ErrorNoFilesFound);
            }

            try
            {
                var e = Encoding.Default;
                // Any EncodingType other than the four named keeps Encoding.Default; this choice
                // affects only the output.
                if (encoding == EncodingType.Unicode) e = Encoding.Unicode; else if (encoding == EncodingType.BigEndianUnicode) e = Encoding.BigEndianUnicode; else if (encoding == EncodingType.UTF8) e = Encoding.UTF8; else if (encoding == EncodingType.ASCII) e = Encoding.ASCII;

                using (var outputFile = new StreamWriter(outputDestinationPath, false, e))
                {
                    foreach (string inputFileName in allFileList)
                    {
                        // The output itself is skipped when it appears among the inputs, using
                        // exact, case-sensitive string equality.
                        if (!inputFileName.Equals(outputDestinationPath))
                        {
                            Log(inputFileName);
                            // Inputs are decoded with Encoding.Default unless a byte order mark
                            // indicates otherwise.
                            using (var sr = new StreamReader(inputFileName, Encoding.Default))
                            {
                                char[] charArray = null;
                                // Blocks of up to 4096 characters are read until Peek reports the
                                // end; writing only num characters means a 5000-character file is
                                // written as 4096 then 904.
                                while (sr.Peek() >= 0)
                                {
                                    charArray = new char[4096];
                                    var num = sr.Read(charArray, 0, charArray.Length);
                                    outputFile.Write(charArray, 0, num);
                                }
                            }
                        }
                    }
                }
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (BelveNexException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Abort and BelveNexException instances are rethrown above; anything else becomes
                // FileSystemFailed with its message, after the using blocks have disposed the
                // streams.
                throw new ActivityException(FileError.FileSystemFailed, string.Format(R.ErrorFileSystemFailed_f, e.Message));
            }

            Progress = 90;
        }
        
        /// <summary>
        /// Mirrors the compression filter setup but sets MatchCase to false and has no try/catch.
        /// </summary>
        private List<string> GetFileList(string inputPath, ConcatenateFileBinder binder)
        {
            var result = new List<string>();

            FilterConstruct filter = new FilterConstruct();
            filter.Source = inputPath;
            filter.MatchCase = false;
            filter.ExcludeMask = binder.ExcludeMask;
            filter.RegularExpression = binder.ExcludeRegularExpression;
            filter.IsOlder = binder.HasIfOlderThan;
            if (filter.IsOlder)
            {
                filter.OlderDateTime = Convert.ToDateTime(binder.IfOlderThan.DateTimeExpression);
            }
            filter.IsNewer = binder.HasIfNewerThan;
            if (filter.IsNewer)
            {
                filter.NewerDateTime = Convert.ToDateTime(binder.IfNewerThan.DateTimeExpression);
            }
            filter.SubFolder = binder.IncludeSubFolders;
            if (!string.IsNullOrEmpty(binder.AttributesBinder.AttributeFilter))
            {
                filter.Readonly = (int)binder.AttributesBinder.ReadOnly;
                filter.Archive = (int)binder.AttributesBinder.Archive;
                filter.System = (int)binder.AttributesBinder.System;
                filter.Hidden = (int)binder.AttributesBinder.Hidden;
                filter.Compressed = (int)binder.AttributesBinder.Compression;
                filter.Encrypted = (int)binder.AttributesBinder.Encryption;
            }
            FileFilter fileFilter = new FileFilter { StopExecution = false };
            result = fileFilter.GetFileList(filter);

            return result;
        }
    }
}
