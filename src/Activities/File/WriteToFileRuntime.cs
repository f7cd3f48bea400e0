/*
 * Writes text to a file for the write-to-file activity, overwriting or appending according to
 * FileModify. User-chosen tokens in the data are first turned into NUL, EOT, backspace and
 * form-feed characters, and the parent folder is created when missing. WriteToFile then retries on
 * I/O errors. After a successful write, the encoded byte count of the data can be stored in a
 * result variable.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Binders.File;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.File;

namespace BelveNex.Plugins.File.Runtime.Activities.File
{
    [ActivityRuntime(Executes = typeof(BelveNex.Plugins.File.Activities.File.WriteToFileActivity))]
    public class WriteToFileRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var parameters = args.Parameters;
            var binder = args.Binder as WriteToFileBinder;

            var encoding = binder.EncodingType;
            var filename = binder.RFile;
            var dataToWrite = binder.DataToWrite;            
            var replace = binder.Replace;
            var eot = binder.EOT;
            var backspace = binder.Backspace;
            var np = binder.NP;

            var overwriteFile = false;
            if (binder.FileModify == FileModifyType.OverwriteFile)
                overwriteFile = true;
            else
                overwriteFile = false;

            var resultVar = binder.ResultVariable;

            Progress = 30;
            var writeEncoding = Utilities.GetFileEncoding(encoding);

            try
            {
                #region replace ascii chars

                // This reverses ReadFromFileRuntime's mapping: with Replace set to "[NUL]", the
                // data "a[NUL]b" is written as "a\0b".
                if(!string.IsNullOrEmpty(replace))
                {
                    dataToWrite = dataToWrite.Replace(replace, Convert.ToChar(AsciiConstants.Ascii_NUL).ToString());
                }

                if(!string.IsNullOrEmpty(eot))
                {
                    dataToWrite = dataToWrite.Replace(eot, Convert.ToChar(AsciiConstants.Ascii_EOT).ToString());
                }

                if(!string.IsNullOrEmpty(backspace))
                {
                    dataToWrite = dataToWrite.Replace(backspace, Convert.ToChar(AsciiConstants.Ascii_BS).ToString());
                }                

                if(!string.IsNullOrEmpty(np))
                {
                    dataToWrite = dataToWrite.Replace(np, Convert.ToChar(AsciiConstants.Ascii_FF).ToString());
                }

                #endregion

                var dirName = Path.GetDirectoryName(filename);
                // A bare file name has an empty directory part, so nothing is created and the path
                // stays relative to the current directory.
                if(!string.IsNullOrWhiteSpace(dirName) && !Directory.Exists(dirName))
                {
                    Log(R.ActivityRunningWriteToFileCreateDirectory, dirName);
                    Directory.CreateDirectory(dirName);
                }
                
                Log(R.ActivityRunningWriteToFile, filename);
                var success = WriteToFile(filename, dataToWrite, overwriteFile, writeEncoding);

                // Abort is checked only after the write has finished, so data already written
                // stays in the file even when the task is aborting.
                PumpMessages();
                if (!success)
                {
                    throw new ActivityException(FileError.ErrorSystemFail, "Cannot write to file.");
                }
                if (IsTaskAborting) throw new AmAbortException();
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

            //Determine byte count after successfully writing file.
            //We use the encoding object to determine the bytes needed to encode our source string.
            if (!string.IsNullOrEmpty(dataToWrite) && !string.IsNullOrEmpty(resultVar))
            {
                // GetByteCount measures the replaced data without any preamble and without the
                // line break added when appending; for example, "héllo" in UTF-8 is 6 bytes. Empty
                // data leaves the variable untouched.
                UpdateVariable(resultVar, writeEncoding.GetByteCount(dataToWrite));
            }            

            Progress = 90;
        }

        /// <summary>
        /// Tries up to 10 times. Each IOException, such as a file locked by another process, waits
        /// one second before the next attempt, while any other exception stops at once. Returns
        /// false if no attempt succeeded.
        /// </summary>
        private static bool WriteToFile(string filename, string dataToWrite, bool overwriteFile, Encoding encoding)
        {
            var success = false;
            int attempts = 0;
            bool keepTrying = true;
            while (keepTrying && !success && attempts < 10)
            {
                try
                {
                    // The second argument is append, so appending opens at the end of the existing
                    // file and overwriting truncates it.
                    using (var stream = new StreamWriter(filename, !overwriteFile, encoding))
                    {
                        //write a return if it isnt an overwrite
                        if (!overwriteFile)
                        {
                            // When appending to a non-empty file, a line break is written first,
                            // so "abc" plus "x" gives "abc", a line break, then "x".
                            if (stream.BaseStream.Length > 0) stream.WriteLine();
                        }

                        stream.Write(dataToWrite);
                        success = true;
                    }
                }
                catch (IOException)
                {
                    Thread.Sleep(1000);
                    attempts++;
                }
                catch (Exception)
                {
                    keepTrying = false;
                }
            }

            return success;
        }
    }
}
