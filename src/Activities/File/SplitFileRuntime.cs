/*
 * Splits a file into fixed-size pieces for the split-file activity. The piece size comes from the
 * binder as a text number plus a unit, or from the one-floppy preset, and is converted to bytes.
 * That size is checked against the file length and a 4096-byte minimum, then handed to
 * FileSplitter.SplitFile through ThreadExecution.Execute. The destination folder is created before
 * those checks.
 */
using System;
using System.IO;
using BelveNex.Core;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Binders.File;
using BelveNex.Plugins.File.Runtime.Core;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.File;

namespace BelveNex.Plugins.File.Runtime.Activities.File
{
    [ActivityRuntime(Executes = typeof(BelveNex.Plugins.File.Activities.File.SplitFileActivity))]
    public class SplitFileRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var parameters = args.Parameters;
            var binder = args.Binder as SplitFileBinder;

            var fileToSplit = binder.RFile;
            if (!System.IO.File.Exists(fileToSplit))
                Muffle(() =>
                           { throw new ActivityException(FileError.ErrorFileNotExist, R.ErrorFileNotExist_f, fileToSplit); });

            var destsplit = binder.RDestination;

            var size = binder.RSize;
            var pieceSize = binder.PieceSize;
            var bytetype = binder.ByteType;                        

            Log(R.ActivityRunningSplitFile, fileToSplit, pieceSize, destsplit, size);
            if (!Directory.Exists(destsplit))
            {
                Directory.CreateDirectory(destsplit);
            }

            if (pieceSize == FileSplitPieceSizeType.OneFloppyDisk)
            {
                // The preset is 1440 KB, which becomes 1,474,560 bytes below.
                size = "1440";
                bytetype = ByteType.KB;
            }

            var sizeToSplit = Convert.ToDouble(size);

            // Units are powers of 1024, so "2" MB gives 2,097,152 bytes. Any other ByteType leaves
            // the number as bytes.
            switch (bytetype)
            {
                case ByteType.KB:
                    sizeToSplit *= 1024;
                    break;
                case ByteType.MB:
                    sizeToSplit *= 1048576;
                    break;
                case ByteType.GB:
                    sizeToSplit *= 1073741824;
                    break;
            }

            // Convert.ToInt64 rounds to the nearest whole byte, so "1.5" KB becomes 1536.
            long longsize = Convert.ToInt64(sizeToSplit);


            //get file size type
            var f = new FileInfo(fileToSplit);
            // A piece must be smaller than the file, so a 1,000,000-byte file with a
            // 1,000,000-byte piece size is rejected.
            if (longsize >= f.Length)
            {
                Muffle(() =>
                           { throw new ActivityException(FileError.ErrorSplitFilePieceSizeIsOverFileSize, R.ErrorSplitFilePieceSizeIsOverFileSize); });
            }

            // Piece sizes under 4096 bytes are rejected as well, and this check runs after the
            // file-length check.
            if (longsize < 4096)
            {
                Muffle(() =>
                           { throw new ActivityException(FileError.ErrorSplitFilePieceSozeBelowMinimum, R.ErrorSplitFilePieceSozeBelowMinimum); });
            }
                        

            Progress = 30;
            try
            {
                var fSplitter = new FileSplitter {SegmentSize = longsize};
                ThreadExecution.Execute(() => fSplitter.SplitFile(fileToSplit, destsplit, this), this);                
                Log(R.ActivityRunningSplitFileIsDone);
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
                throw new ActivityException(FileError.ErrorSystemFail, R.ErrorFileSystemFailed_f, ex.Message);
            }
            Progress = 90;
        }
    }
}
