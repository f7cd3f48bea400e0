/*
 * Helpers that turn a source expression, a matched input file or folder, and a destination pattern
 * into concrete output paths, creating the destination folders as they go. Wildcard target names
 * are resolved through ResolveFileName. Before a file's relative subfolder is added under the
 * output directory, the output-path builders cut the source expression at its first '|' and remove
 * the source folder from the input's folder. The other helpers map an encoding enum to an
 * Encoding, expand a folder expression into a search pattern, delete a directory tree, scale
 * progress values and read trailing file numbers. One more waits until a file can be opened for
 * reading, stopping if the task is aborted.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.Runtime;

namespace BelveNex.Plugins.File.Runtime
{
    /// <summary>
    /// Every member is static and the class holds no state, so each call works only from its
    /// arguments and the file system.
    /// </summary>
    public class Utilities
    {
        /// <summary>
        /// Each listed enum value maps to its matching Encoding; any other value falls through to
        /// ASCII.
        /// </summary>
        public static Encoding GetFileEncoding(FileEncodingType fEncoding)
        {
            switch (fEncoding)
            {
                case FileEncodingType.Default:
                    // Encoding.Default depends on the runtime: it is the system ANSI code page on
                    // .NET Framework and UTF-8 on .NET Core and later.
                    return Encoding.Default;
                case FileEncodingType.Unicode:
                    return Encoding.Unicode;
                case FileEncodingType.BigEndianUnicode:
                    return Encoding.BigEndianUnicode;
                case FileEncodingType.Utf8:
                    return Encoding.UTF8;
                default:
                    return Encoding.ASCII;
            }
        }


        /// <summary>
        /// Splits the expression into a folder part and a file part, then rebuilds it as a search
        /// pattern. C:\data\*.txt with an existing C:\data stays C:\data\*.txt. C:\data\ becomes
        /// C:\data\*.*, and a bare report.txt becomes report.txt under the current directory.
        /// </summary>
        public static string GetFileSource(string folderSource)
        {
            // spec: return the full path of the folderSource or string.empty if folder does not exist
            string folder = Path.GetDirectoryName(folderSource);
            string fileType = Path.GetFileName(folderSource);

            // An expression that ends in a separator has an empty file part, so it is widened to
            // match every file.
            if (string.IsNullOrEmpty(fileType))
                fileType = "*.*";

            // Only an explicit folder is checked for existence; if it is missing the result is
            // string.Empty rather than a path.
            if (!string.IsNullOrEmpty(folder))
            {
                // given path specific folder check it exists

                if (!System.IO.Directory.Exists(folder))
                    return string.Empty;

                folderSource = Path.Combine(folder, fileType);
            }
            else
            {
                // user functioning folder
                folderSource = Path.Combine(Environment.CurrentDirectory, fileType);
            }
            return folderSource;
        }

        /// <summary>
        /// Works depth-first: subfolders are emptied and removed before this folder's own files.
        /// That way the final Delete, which has no recursive flag, runs on an empty directory.
        /// </summary>
        public static void DeleteRecursiveFolder(DirectoryInfo dirInfo)
        {
            foreach (DirectoryInfo subdir in dirInfo.GetDirectories())
                DeleteRecursiveFolder(subdir);

            foreach (FileInfo fInfo in dirInfo.GetFiles())
            {
                // Setting the attributes to Normal clears ReadOnly, which would otherwise make
                // FileInfo.Delete throw.
                fInfo.Attributes = FileAttributes.Normal;
                fInfo.Delete();
            }

            dirInfo.Delete();
        }

        /// <summary>
        /// Builds the destination for a file whose output folder is renamed from the pattern. With
        /// inputPath C:\src\Rep*.*, inputFilePath C:\src\Rep01\a.txt and outputPath D:\out\New*.*,
        /// the relative folder is \Rep01 and the varying part 01 is added to New, giving
        /// D:\out\New01\a.txt. D:\out\New01 is created if it does not exist.
        /// </summary>
        public static string GenerateOutputFolderNameForCopy(string inputPath, string inputFilePath, string outputPath,
            bool preserveFolderStructure)
        {
            var outputFile = string.Empty;

            try
            {
                var outputDirectory = Path.GetDirectoryName(outputPath);
                var outputFileName = Path.GetFileName(outputPath);
                var outputFileNameWithoutExtension = Path.GetFileNameWithoutExtension(outputPath);
                var outputFileNameExtension = Path.GetExtension(outputPath);

                var inputSourcePath = inputPath;
                // Only the text before the first '|' is used as the source expression; the check
                // is > 0, so a '|' in the first position is not treated as a separator.
                if (inputSourcePath.IndexOf('|') > 0)
                    inputSourcePath = inputSourcePath.Substring(0, inputSourcePath.IndexOf('|'));

                var inputDirectory = Path.GetDirectoryName(inputSourcePath);
                var inputFileDirectory = Path.GetDirectoryName(inputFilePath);
                // Removes the source folder from the front of the file's folder by length alone,
                // keeping the leading separator. C:\src and C:\src\Rep01 give \Rep01.
                if (inputDirectory != null &&
                    (inputFileDirectory != null && inputDirectory.Length <= inputFileDirectory.Length))
                    inputFileDirectory = inputFileDirectory.Substring(inputDirectory.Length,
                        inputFileDirectory.Length - inputDirectory.Length);

                // Joining puts a separator before the relative part's own leading one. Alternate
                // separators are then normalized, and each doubled separator is collapsed in a
                // single pass.
                outputDirectory += Path.DirectorySeparatorChar + inputFileDirectory;
                outputDirectory = outputDirectory.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                outputDirectory = outputDirectory.Replace(Path.DirectorySeparatorChar.ToString() + Path.DirectorySeparatorChar, Path.DirectorySeparatorChar.ToString());

                // Get folder name and two extra chars from folder expression
                var inputFileName = Path.GetFileName(inputPath);
                // Drops the last three characters of the source expression's file part, so Rep*.*
                // becomes Rep; a part shorter than three characters throws here.
                inputFileName = inputFileName.Substring(0, inputFileName.Length - 3);
                var outputDirRightSide = Path.GetFileName(outputDirectory);
                // The characters of the last output folder beyond the prefix length are the part
                // that varied: Rep01 with prefix Rep gives 01.
                var outputExtraChars = outputDirRightSide.Substring(inputFileName.Length,
                    outputDirRightSide.Length - inputFileName.Length);

                // Replace right side of output folder with merged name
                var renamedFolder = Path.GetFileName(outputFileName);
                // The destination pattern's file part is trimmed the same way and given those
                // characters, so New*.* becomes New01.
                renamedFolder = renamedFolder.Substring(0, renamedFolder.Length - 3);
                renamedFolder += outputExtraChars;

                // Create and point src method to new folder
                var destinationPath = Path.GetDirectoryName(outputPath) +
                                              Path.DirectorySeparatorChar + renamedFolder;
                // Inside the renamed folder the input file keeps its own name.
                outputFile = destinationPath + Path.DirectorySeparatorChar + Path.GetFileName(inputFilePath);

                if (!Directory.Exists(destinationPath))
                {
                    Directory.CreateDirectory(destinationPath);
                }
            }
            catch (Exception ex)
            {
                // Only the message is passed on, so callers get a plain Exception without the
                // original type or stack trace.
                throw new Exception(ex.Message);
            }
            return outputFile;
        }

        /// <summary>
        ///     Generate the destination outputfile name for the copied file
        /// </summary>
        /// <param name="inputPath"></param>
        /// <param name="outputPath"></param>
        /// <param name="inputFilePath"></param>
        /// <param name="preserveFolderStructure"></param>
        /// <returns></returns>
        public static string GenerateOutputFileNameForCopy(string inputPath, string inputFilePath, string outputPath,
            bool preserveFolderStructure)
        {
            var outputFile = string.Empty;

            try
            {
                var outputDirectory = Path.GetDirectoryName(outputPath);
                var outputFileName = Path.GetFileName(outputPath);
                var outputFileNameWithoutExtension = Path.GetFileNameWithoutExtension(outputPath);
                var outputFileNameExtension = Path.GetExtension(outputPath);

                // With preserveFolderStructure, the input file's folder, taken relative to the
                // source expression's folder, is added under the output directory; without it,
                // every file goes straight into the output directory.
                if (preserveFolderStructure)
                {
                    var inputSourcePath = inputPath;
                    if (inputSourcePath.IndexOf('|') > 0)
                        inputSourcePath = inputSourcePath.Substring(0, inputSourcePath.IndexOf('|'));

                    var inputDirectory = Path.GetDirectoryName(inputSourcePath);
                    var inputFileDirectory = Path.GetDirectoryName(inputFilePath);
                    if (inputDirectory != null &&
                        (inputFileDirectory != null && inputDirectory.Length <= inputFileDirectory.Length))
                        inputFileDirectory = inputFileDirectory.Substring(inputDirectory.Length,
                            inputFileDirectory.Length - inputDirectory.Length);

                    outputDirectory += Path.DirectorySeparatorChar + inputFileDirectory;
                }
                outputDirectory = outputDirectory.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                outputDirectory = outputDirectory.Replace(Path.DirectorySeparatorChar.ToString() + Path.DirectorySeparatorChar, Path.DirectorySeparatorChar.ToString());

                // Any path that now starts with a separator gets a second one. This restores a
                // \\server\share prefix that the collapse above cut to a single separator.
                if (outputDirectory.StartsWith(Path.DirectorySeparatorChar.ToString()))
                    outputDirectory = Path.DirectorySeparatorChar + outputDirectory;

                // From here outputFile holds the directory with exactly one trailing separator,
                // and the file name is appended to it below.
                if (!outputDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    outputFile = outputDirectory + Path.DirectorySeparatorChar;
                else
                    outputFile = outputDirectory;

                // The directory is created before the name is resolved, and CreateDirectory also
                // creates any missing parent folders.
                if (!Directory.Exists(outputFile))
                {
                    Directory.CreateDirectory(outputFile);
                }

                // A name part of * takes the input file's own base name, and an extension of .*
                // takes its own extension, so *.bak for report.txt gives report.bak.
                if (outputFileNameWithoutExtension.Equals("*"))
                    outputFileNameWithoutExtension = Path.GetFileNameWithoutExtension(inputFilePath);

                if (outputFileNameExtension.Equals(".*"))
                    outputFileNameExtension = Path.GetExtension(inputFilePath);

                // Make sure we have a legal target after the directory
                // and resolve all that good season-to-taste stuff
                if (outputFileName == string.Empty ||
                    outputFileName.Equals("*"))
                    outputFile += Path.GetFileName(inputFilePath);
                else
                {
                    // A name with no wildcard left is used as it is. Otherwise ResolveFileName
                    // merges the pattern name, without its extension, with the input's base name,
                    // and the extension is added afterwards: new_* with report and .txt gives
                    // new_report.txt.
                    if (!outputFileNameWithoutExtension.Contains("*") &&
                        !outputFileNameWithoutExtension.Contains("?") &&
                        !outputFileNameExtension.Contains("*") &&
                        !outputFileNameExtension.Contains("?"))
                        outputFile += outputFileNameWithoutExtension + outputFileNameExtension;
                    else
                    {
                        var resolvedOutputFileName = ResolveFileName(outputFileNameWithoutExtension,
                            Path.GetFileNameWithoutExtension(inputFilePath));
                        outputFile += resolvedOutputFileName + outputFileNameExtension;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return outputFile;
        }

        /// <summary>
        /// Returns the text after the last platform separator; with no separator, LastIndexOf gives
        /// -1 and the whole string comes back. Alternate separators are not considered.
        /// </summary>
        public static string GetFileName(string fullPath)
        {
            return fullPath.Substring(fullPath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
        }

        /// <summary>
        /// Returns the last path segment, so C:\data\logs gives logs. A path whose only separator
        /// is its first character gives that separator alone, and a path with no separator gives
        /// string.Empty.
        /// </summary>
        public static string GetDirectoryName(string fullPath)
        {
            var lastOccur = fullPath.LastIndexOf(Path.DirectorySeparatorChar);
            if (lastOccur == 0)
            {
                // no path because we are at the root
                return fullPath.Substring(0, 1);

            }
            else if (lastOccur > 0)
            {
                var fullPathLen = fullPath.Length;
                return fullPath.Substring(lastOccur + 1, fullPathLen - lastOccur - 1);
            }

            return string.Empty;
        }

        /// <summary>
        /// Maps files copied onto a bar of range steps. With more files than steps, the position is
        /// the fraction done times range, returned only if it moves past progress and stays below
        /// range: 50 of 200 files at range 100 gives 25. With fewer files, each file is worth
        /// range/fileCount steps in integer division, so 3 files at range 100 reach 99. A fileCount
        /// of zero throws DivideByZeroException.
        /// </summary>
        public static int CalcProgressBar(int progress, int filesCopied, int fileCount, int range)
        {
            var partitionVal = 0;

            if (fileCount > range)
            {
                partitionVal = fileCount/range;

                // determine the actual percent complete
                var percentComplete = (filesCopied*1.0f/fileCount);

                // calcualte the movement amount for the porgress
                var calcProgress = (int) (percentComplete*range);

                if (calcProgress < range && calcProgress > progress)
                    return calcProgress;
                return progress;
            }
            partitionVal = range/fileCount;
            return filesCopied*partitionVal;
        }

        /// <summary>
        /// Parses the text after the last '.', so log.007 gives 7; a name with no dot is parsed
        /// whole. Any parse failure returns -1.
        /// </summary>
        public static int GetFileNumberOld(string fileName)
        {
            try
            {
                var lastOccur = fileName.LastIndexOf('.');
                return int.Parse(fileName.Substring(lastOccur + 1, fileName.Length - lastOccur - 1));
            }
            catch
            {
            }
            return -1;
        }

        /// <summary>
        /// Reads the run of digits at the end of the name, so backup12 gives 12 and a.log.3 gives
        /// 3.
        /// </summary>
        public static int GetFileNumber(string fileName)
        {
            var endDigitsRegExp = new Regex(@"\d+$",
                                            RegexOptions.Compiled |
                                            RegexOptions.IgnorePatternWhitespace |
                                            RegexOptions.IgnoreCase);

            try
            {
                var match = endDigitsRegExp.Match(fileName);
                // The pattern has no capture groups, so Groups holds only the whole match and
                // Count is 1 whether or not anything matched.
                if (match.Groups.Count > 1)
                {
                    throw new ApplicationException(
                        string.Format("bad match on file {0} trying to get file number", fileName));
                }
                if (match.Groups.Count < 1)
                    // if there is nothing to do, don't do it!
                    return -1;
                // When nothing matched, Value is empty and int.Parse throws; that exception, like
                // an overflow from a very long digit run, is caught below and gives -1.
                var mgResults = match.Groups[0];
                return int.Parse(mgResults.Value);
            }
            catch
            {
            }
            return -1;
        }

        /// <summary>
        /// Gives the truncated integer percentage of x out of y, so 1 of 3 gives 33. A y of zero
        /// throws DivideByZeroException, which is caught and gives 0. Above about 21 million, 100*x
        /// wraps around, since int arithmetic here is unchecked.
        /// </summary>
        public static int GetPercentComplete(int x, int y)
        {
            try
            {
                return 100*x/y;
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// With inputSourcePath C:\src\*.*, inputFile C:\src\sub\a.txt, destination D:\out\*.bak
        /// and preserveFolderStructure set, the result is D:\out\sub\a.bak. D:\out\sub is created
        /// if it does not exist.
        /// </summary>
        public static string GenerateOutputFileName(string inputSourcePath, string inputFile, string outputDestinationPath,
            bool preserveFolderStructure)
        {
            var outputfile = string.Empty;
            try
            {
                var outputDirPath = Path.GetDirectoryName(outputDestinationPath);
                var inputFileName = Path.GetFileName(outputDestinationPath);
                var inputFileNameWithoutExtension = Path.GetFileNameWithoutExtension(outputDestinationPath);
                var inputFileNameExtension = Path.GetExtension(outputDestinationPath);

                if (preserveFolderStructure)
                {
                    var srcPath = inputSourcePath;
                    if (srcPath.IndexOf('|') > 0)
                        srcPath = srcPath.Substring(0, srcPath.IndexOf('|'));
                    var sourcePath = Path.GetDirectoryName(srcPath);
                    var inputFileFolderPath = Path.GetDirectoryName(inputFile);
                    // Removes every occurrence of the source folder text, not only a leading one,
                    // leaving the relative part with its leading separator, such as \sub.
                    inputFileFolderPath = inputFileFolderPath.Replace(sourcePath, string.Empty);

                    // Get the dest foldername from file selection

                    outputDirPath += inputFileFolderPath;
                }

                //create directories
                if (!Directory.Exists(outputDirPath))
                {
                    Directory.CreateDirectory(outputDirPath);
                }

                // A literal backslash separates the directory from the name here, not
                // Path.DirectorySeparatorChar.
                outputfile = outputDirPath + "\\";

                if (inputFileNameWithoutExtension.Equals("*"))
                    inputFileNameWithoutExtension = Path.GetFileNameWithoutExtension(inputFile);

                if (inputFileNameExtension.Equals(".*"))
                    inputFileNameExtension = Path.GetExtension(inputFile);

                // Make sure we have a legal target after the directory
                // and resolve all that good season-to-taste stuff
                if (inputFileName == string.Empty)
                    outputfile += Path.GetFileName(inputFile);
                else
                {
                    if (!inputFileNameWithoutExtension.Contains("*") &&
                        !inputFileNameWithoutExtension.Contains("?") &&
                        !inputFileNameExtension.Contains("*") &&
                        !inputFileNameExtension.Contains("?"))
                        outputfile += inputFileNameWithoutExtension + inputFileNameExtension;
                    else
                    {
                        // The full pattern name, extension included, and the full input file name
                        // go to ResolveFileName, so no extension is added after its result.
                        var resolvedOutputFileName = ResolveFileName(inputFileName,
                            Path.GetFileName(inputFile));
                        outputfile += resolvedOutputFileName;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return outputfile;
        }

        /// <summary>
        /// Applies the same prefix-and-extra-characters renaming as
        /// GenerateOutputFolderNameForCopy, but to inputFolder. The returned path puts the input
        /// folder's last segment inside the renamed destination folder, which is created if
        /// missing.
        /// </summary>
        public static string GenerateOutputFolderName(string inputSourcePath, string inputFolder, string outputDestinationPath,
            bool preserveFolderStructure)
        {
            var outputFolder = string.Empty;
            try
            {
                var outputDirectory = Path.GetDirectoryName(outputDestinationPath);
                var outputFolderName = Path.GetFileName(outputDestinationPath);
                var outputFolderNameWithoutExtension = Path.GetFileNameWithoutExtension(outputDestinationPath);
                var outputFolderNameExtension = Path.GetExtension(outputDestinationPath);

                var srcPath = inputSourcePath;
                if (srcPath.IndexOf('|') > 0)
                    srcPath = srcPath.Substring(0, srcPath.IndexOf('|'));

                var sourceFolderPath = Path.GetDirectoryName(srcPath);
                var inputFolderPath = Path.GetDirectoryName(inputFolder);
                if (sourceFolderPath != null &&
                    (inputFolderPath != null && sourceFolderPath.Length <= inputFolderPath.Length))
                    inputFolderPath = inputFolderPath.Substring(sourceFolderPath.Length,
                        inputFolderPath.Length - sourceFolderPath.Length);

                // Get the dest foldername from file selection
                outputDirectory += Path.DirectorySeparatorChar + inputFolderPath;
                outputDirectory = outputDirectory.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                outputDirectory = outputDirectory.Replace(Path.DirectorySeparatorChar.ToString() + Path.DirectorySeparatorChar, Path.DirectorySeparatorChar.ToString());

                // Get folder name and two extra chars from folder expression
                var inputFileName = Path.GetFileName(inputSourcePath);
                inputFileName = inputFileName.Substring(0, inputFileName.Length - 3);
                var outputDirRightSide = Path.GetFileName(outputDirectory);
                var outputExtraChars = outputDirRightSide.Substring(inputFileName.Length,
                    outputDirRightSide.Length - inputFileName.Length);

                // Replace right side of output folder with merged name
                var renamedFolder = Path.GetFileName(outputFolderName);
                renamedFolder = renamedFolder.Substring(0, renamedFolder.Length - 3);
                renamedFolder += outputExtraChars;

                // Create and point src method to new folder
                var destFolderPath = Path.GetDirectoryName(outputDestinationPath) +
                                              Path.DirectorySeparatorChar + renamedFolder;
                outputFolder = destFolderPath + Path.DirectorySeparatorChar + Path.GetFileName(inputFolder);

                if (!Directory.Exists(destFolderPath))
                {
                    Directory.CreateDirectory(destFolderPath);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return outputFolder;
        }

        //CALCULATE OUTPUT FILE NAME
        public static string ResolveFileName(string regExpr, string fileName)
        {
            // Walks the pattern one character at a time. Literal characters and '?' matches are
            // inserted at insertPoint, while a '*' appends to the end of the builder.
            var sb = new StringBuilder();
            try
            {
                // A pattern with no extension takes the input file's extension, so ab? with
                // xyz.txt becomes ab?.txt and resolves to abz.txt.
                if (!Path.HasExtension(regExpr))
                {
                    regExpr += Path.GetExtension(fileName);
                }
                fileName = Path.GetFileNameWithoutExtension(fileName);
                var found = true;
                var insertPoint = 0;
                for (var i = 0; i < regExpr.Length; i++)
                {
                    // A '?' at position i copies the input base name's character at the same
                    // position i, or nothing if the name is shorter.
                    if (regExpr[i] == '?')
                    {
                        if (found && i < fileName.Length)
                        {
                            sb.Insert(insertPoint, fileName[i]);
                            insertPoint++;
                        }
                    }
                    else if (regExpr[i] == '*')
                    {
                        // A pattern ending in '*' takes the else branch and appends the whole base
                        // name, so new_* with report gives new_report. After any '*', found is
                        // false, so a later '?' copies nothing and a later '*' appends the whole
                        // base name again.
                        if (found && i < fileName.Length && !regExpr.EndsWith("*"))
                        {
                            sb.Append(fileName.Substring(insertPoint, (fileName.Length - i)));
                            insertPoint += fileName.Length - i;
                            found = false;
                        }
                        else
                        {
                            sb.Append(fileName);
                            found = false;
                        }
                    }
                    else
                    {
                        sb.Insert(insertPoint, regExpr[i]);
                        insertPoint++;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Opens the file for reading and closes the handle at once, returning true only if the
        /// open succeeds. The default sharing mode fails while another process has the file open
        /// for writing. Every exception, whether a missing file, a lock or denied access, gives
        /// false, so the result does not say which.
        /// </summary>
        public static bool IsFileAccessible(string file)
        {
            bool result = false;

            try
            {
                /* dispose of the stream object to close the handle,
                * otherwise SharePoint Designer errors on copy
                */
                using (new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    result = true;
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Polls every 500 ms until the file can be opened for reading. Existence is checked once
        /// at the start, so a file that is missing then makes the method return at once.
        /// </summary>
        public static void WaitUntilFileIsAccessible(string fileName, ActivityRuntime activityRuntime)
        {
            var fileIsFinished = false;

            var fileChecker = new FileInfo(fileName);

            if (fileChecker.Exists)
                while (!fileIsFinished)
                {
                    // If the user aborts the taks, let's bail out and
                    // inform the activity. An exception will be thrown.
                    if (activityRuntime.IsTaskAborting)
                    {
                        // Abort is checked before each attempt, so an aborting task ends the wait
                        // with AmAbortException instead of looping on.
                        throw new AmAbortException();
                    }

                    // Make sure we are being a good windows citizen!
                    activityRuntime.PumpMessages();

                    // PumpMessages runs once per pass before this probe, and the 500 ms sleep
                    // blocks the calling thread between probes.
                    fileIsFinished = IsFileAccessible(fileName);
                    if (!fileIsFinished)
                        Thread.Sleep(500);
                }
        }
    }
}
