/*
 * Reads text from a file into a variable for the read-from-file activity. The start position is
 * 1-based, an optional length limit comes from the MAXBYTES parameter, and decoding uses the
 * encoding Utilities.GetFileEncoding maps from the binder's choice. With the default encoding the
 * start is reached by a byte seek; with the others, characters are read and discarded. Optional
 * variables then receive the character count and the next position, four control characters can be
 * swapped for user strings, and the text goes to the result variable.
 */
using System;
using System.IO;
using System.Text;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Binders.File;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.File;

namespace BelveNex.Plugins.File.Runtime.Activities.File
{
    [ActivityRuntime(Executes = typeof(BelveNex.Plugins.File.Activities.File.ReadFromFileActivity))]
    public class ReadFromFileRuntime : ActivityRuntime
    {
        /// <summary>
        /// Chooses a decoder by comparing with == against Encoding.UTF8, Encoding.Default and
        /// Encoding.BigEndianUnicode. Any other encoding falls back to Encoding.Unicode, which is
        /// UTF-16 little-endian.
        /// </summary>
        private string GetStringBlockRead(byte[] byteBlock, Encoding encoding)
        {
            if (encoding == Encoding.UTF8)
            {
                return Encoding.UTF8.GetString(byteBlock);
            }
            if (encoding == Encoding.Default)
            {
                return Encoding.Default.GetString(byteBlock);
            }
            if (encoding == Encoding.BigEndianUnicode)
            {
                return Encoding.BigEndianUnicode.GetString(byteBlock);
            }

            return Encoding.Unicode.GetString(byteBlock);
        }

        protected override void ExecuteStep(ExecuteArgs args)
        {
            var parameters = args.Parameters;
            var binder = args.Binder as ReadFromFileBinder;

            var encoding = binder.EncodingType;
            var fileToCreate = binder.RFile;
            var replaceNull = binder.ReplaceNull;
            var replaceEot = binder.ReplaceEOT;
            var replaceBackspace = binder.ReplaceBackspace;
            var replaceNp = binder.ReplaceNP;
            var replace = binder.Replace;
            var EOT = binder.EOT;
            var Backspace = binder.Backspace;
            var NP = binder.NP;
            if (!System.IO.File.Exists(fileToCreate))
            {
                throw new ActivityException(FileError.ErrorFileNotExist, R.ErrorFileNotExist_f, fileToCreate);
            }

            var resultVar = binder.RResultVariable;
            var bytesVariable = binder.BytesVariable;
            var newPositionVariable = binder.NewPositionVariable;
            long readFromPosition = 0;
            if (!string.IsNullOrWhiteSpace(binder.ReadFromPosition))
            {
                var s = binder.ReadFromPosition;
                // A value that fails to parse leaves readFromPosition at 0.
                long.TryParse(s, out readFromPosition);
            }

            // Converts the 1-based position to a 0-based offset: "1" and anything not positive
            // start at 0, while "5" gives 4.
            if (!(readFromPosition > 0)) readFromPosition = 0;
            else readFromPosition--;

            var maxCharsToRead = parameters.GetInt("MAXBYTES", -1);
            // A zero or negative MAXBYTES means no limit, marked by -1.
            if (!(maxCharsToRead > 0)) maxCharsToRead = -1;

            Progress = 30;
            Log(R.ActivityRunningReadFromFile, fileToCreate);

            var readEncoding = Utilities.GetFileEncoding(encoding);

            try
            {
                var text = string.Empty;
                // FileShare.ReadWrite lets the file be read while other handles have it open for
                // writing.
                using (var sr = new StreamReader(new FileStream(fileToCreate, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), readEncoding))
                {
                    // Here the offset counts bytes; in the branch below it counts characters.
                    if (readEncoding == Encoding.Default)
                    {
                        sr.BaseStream.Seek(readFromPosition, SeekOrigin.Begin);
                    }
                    else
                    {
                        //for Unicode files, BigEndian, and UTF8 readEncoding,
                        //we really cant just seek to the exact position we need
                        //without garbling the output. So we read off and discard
                        //chars until we reach our position
                        if (readFromPosition > 0)
                        {
                            var x = 0;
                            // Stops early at end of file, so an offset past the end yields empty
                            // text rather than an error.
                            while (sr.Peek() >= 0)
                            {
                                if (x < readFromPosition) sr.Read();
                                else break;

                                ++x;
                            }
                        }
                    }
                    try
                    {
                        if (maxCharsToRead == -1)
                        {
                            ThreadExecution.Execute(() => { text = sr.ReadToEnd(); }, this);
                        }
                        else
                        {
                            // A single Read call fills the buffer, so text holds at most
                            // maxCharsToRead characters, namely the count that call returned.
                            var sb = new StringBuilder();
                            var buffer = new char[maxCharsToRead];
                            var count = 0;

                            ThreadExecution.Execute(() =>
                                                        {
                                                            count = sr.Read(buffer, 0, maxCharsToRead);
                                                            sb.Append(buffer, 0, count);
                                                            text = sb.ToString();
                                                        }, this);
                        }
                    }
                    catch (AmAbortException)
                    {
                        throw;
                    }
                    catch
                    {
                        // Any read failure other than an abort is passed to Muffle as
                        // ErrorCouldNotOpenFile.
                        Muffle(() =>
                                   {
                                       throw new ActivityException(FileError.ErrorCouldNotOpenFile,
                                                                   R.ErrorCouldNotOpenFile);
                                   });
                    }
                }

                if (!string.IsNullOrEmpty(bytesVariable))
                {
                    // Counts the UTF-16 characters of the decoded text, taken before the
                    // replacements below.
                    UpdateVariable(bytesVariable, text.Length);
                }

                if (!string.IsNullOrEmpty(newPositionVariable))
                {
                    // Converts back to 1-based: a start of "5" (offset 4) with 10 characters read
                    // gives 15, the position of the next unread character.
                    UpdateVariable(newPositionVariable, (readFromPosition + text.Length + 1));
                }

                // Each enabled option swaps one control character for a user string. With Replace
                // set to "[NUL]", the text "a\0b" becomes "a[NUL]b"; WriteToFileRuntime applies
                // the reverse mapping.
                if (replaceNull) text = text.Replace(Convert.ToChar(AsciiConstants.Ascii_NUL).ToString(), replace);
                if (replaceEot) text = text.Replace(Convert.ToChar(AsciiConstants.Ascii_EOT).ToString(), EOT);
                if (replaceBackspace) text = text.Replace(Convert.ToChar(AsciiConstants.Ascii_BS).ToString(), Backspace);
                if (replaceNp) text = text.Replace(Convert.ToChar(AsciiConstants.Ascii_FF).ToString(), NP);

                UpdateVariable(resultVar, text);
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
