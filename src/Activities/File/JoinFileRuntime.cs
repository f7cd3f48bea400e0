/*
 * Joins numbered piece files (name.1, name.2, …) back into one file for the join-file activity. It
 * derives the output path, then scans the source's folder for siblings whose last extension is all
 * digits. It checks that their numbers run without a gap from the smallest, hands the join to
 * FileJoiner through ThreadExecution.Execute, and can then recycle the pieces. IsWholeNumber
 * filters pieces both in the scan and in recycling, so both steps see the same set.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Binders.File;
using BelveNex.Plugins.File.Runtime.Core;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.File;

namespace BelveNex.Plugins.File.Runtime.Activities.File
{
    [ActivityRuntime(Executes = typeof(BelveNex.Plugins.File.Activities.File.JoinFileActivity))]
    public class JoinFileRuntime : ActivityRuntime
    {
        /// <summary>
		///     Verifies that a string consists of digits only
		/// </summary>
		/// <param name="strNumber">The string to be checked</param>
		/// <returns>Returns true if strNumber is a whole number</returns>
		public static bool IsWholeNumber(string strNumber)
		{
			var objNotWholePattern = new Regex("^\\d+$",
				RegexOptions.Compiled);
			return objNotWholePattern.IsMatch(strNumber);
		}

        protected override void ExecuteStep(ExecuteArgs args)
        {
            var parameters = args.Parameters;
            var binder = args.Binder as JoinFileBinder;

            var fileToJoin = binder.RFile;
            if (!System.IO.File.Exists(fileToJoin))
                Muffle(() =>
                           { throw new ActivityException(FileError.ErrorFileNotExist, R.ErrorFileNotExist_f, fileToJoin); });

            var bOverwrite = binder.bOverwrite;
            var bAllFilePiecesMustExit = binder.bAllFilePiecesMustExit;
            var bRecycleFilePieces = binder.bRecycleFilePieces;

            var destFolder = string.Empty;
            if (!string.IsNullOrWhiteSpace(binder.Destination))
            {
                destFolder = binder.Destination;
            }
            else
            {
                // Without a Destination, the output is the source path minus its last extension,
                // so C:\data\report.pdf.1 gives C:\data\report.pdf.
                destFolder = string.Format("{0}\\{1}", System.IO.Path.GetDirectoryName(fileToJoin),
                                           System.IO.Path.GetFileNameWithoutExtension(fileToJoin));
            }

            Log(R.ActivityRunningJoinFile, fileToJoin, destFolder);
            Progress = 30;

            //Calculate number of split file pieces:
            var filename = System.IO.Path.GetFileNameWithoutExtension(fileToJoin);
            var foldername = System.IO.Path.GetDirectoryName(fileToJoin);

            // The pattern reuses that same stem, so for report.pdf.1 every report.pdf.* in the
            // folder is listed. Only entries whose extension is all digits are kept, as ints, and
            // then sorted numerically.
            var pieceFiles = System.IO.Directory.GetFiles(foldername,
                                                   filename + ".*");
            var pieceFilesArray = new ArrayList();
            foreach (var file in pieceFiles)
            {
                var fileExtension = System.IO.Path.GetExtension(file);
                fileExtension = fileExtension.Replace(".", "");
                if (IsWholeNumber(fileExtension)) pieceFilesArray.Add(Convert.ToInt32(fileExtension));
            }
            pieceFilesArray.Sort();

            try
            {
                int fileNumber;
                // The smallest number starts the expected sequence. With no numeric pieces, this
                // index throws, and the filtered catch below wraps that as an ActivityException.
                int.TryParse(pieceFilesArray[0].ToString(), out fileNumber);

                foreach (int num in pieceFilesArray)
                {
                    // Walks the sorted numbers and stops at the first gap. Pieces 1, 2, 4 expect 3
                    // at the third entry, so "report.pdf.3" is named. It goes to Muffle as an
                    // error when bAllFilePiecesMustExit is set and is otherwise logged. Numbers
                    // after the gap are not checked.
                    if (num == fileNumber)
                    {
                        fileNumber++;
                        continue;
                    }

                    if (bAllFilePiecesMustExit)
                    {
                        var missigFile = destFolder + "." + fileNumber;
                        Muffle(() =>
                                   { throw new ActivityException(FileError.ErrorFileNotExist, R.SpanFilemssing_F, missigFile); });
                    }
                    else
                        Log(R.ActivityRunningFilePieceDoesNotExist, destFolder, fileNumber);
                    break;
                }
            }
            catch (Exception ex) when (!(ex is BelveNexException))
            {
                // BelveNexException instances raised in the loop pass through the filter
                // unwrapped; anything else is wrapped here.
                throw new ActivityException(FileError.ErrorSystemFail, R.ErrorFileSystemFailed_f, ex.Message);
            }

            Progress = 60;
            var fJoinner = new FileJoiner();
            try
            {
                var basepath = System.IO.Path.GetDirectoryName(fileToJoin);
                var baseFileName = System.IO.Path.GetFileNameWithoutExtension(fileToJoin);
                var filenumber = Utilities.GetFileNumber(fileToJoin);
                // The existing-output check runs only when neither overwriting nor given a
                // Destination. It tests the same default output path built above.
                if (!bOverwrite && string.IsNullOrWhiteSpace(binder.Destination))
                {
                    if (System.IO.File.Exists(System.IO.Path.Combine(basepath, baseFileName)))
                        Muffle(() =>
                                   {
                                       throw new ActivityException(FileError.ErrorFileAlreadyExist, R.ErrorFileAlreadyExist_f,
                                                                   baseFileName);
                                   });
                }
                // The join runs through ThreadExecution.Execute with this runtime, and recycling
                // below starts only after it returns.
                ThreadExecution.Execute(() => fJoinner.JoinFile(fileToJoin, destFolder, this), this);
                fJoinner = null; //Remove the joinner so we can reliably delete the source

                if (bRecycleFilePieces)
                {
                    // Every numeric piece found earlier is recycled under the name it was found by,
                    // including any after a gap.
                    foreach (var fileName in pieceFiles)
                    {
                        if (IsWholeNumber(System.IO.Path.GetExtension(fileName).Replace(".", "")))
                            FileSendToReCycle.Send(fileName);
                    }
                }
                Log(R.ActivityRunningJoinFileSuccess);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (BelveNexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Unexpected errors are wrapped so callers see one activity error type; abort and
                // BelveNex exceptions pass through unchanged.
                throw new ActivityException(FileError.ErrorSystemFail, R.ErrorFileSystemFailed_f, ex.Message);
            }
            Progress = 90;
        }
    }
}
