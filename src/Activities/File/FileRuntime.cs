using System;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Text;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Constructs;

using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.File;
using BelveNex.Utilities.v10.Filter;

namespace BelveNex.Plugins.File.Runtime.Activities.File
{
    /// <summary>
    /// Shared path, name and attribute helpers for file activities.
    /// </summary>
    public abstract class FileRuntime : ActivityRuntime
    {
        /// <summary>
        /// Parses an attribute string such as "+r-h" and applies it to the given flags. Each '+' or
        /// '-' affects only the single letter after it; other characters are ignored, and a later
        /// entry for the same letter wins. Example: "+r-h" sets ReadOnly and clears Hidden, leaving
        /// the other flags as they were.
        /// </summary>
        protected FileAttributes InitFileAttributes(FileAttributes fAttrs, string attributes)
        {
            attributes = attributes.ToLower();
            int isReadOnly = 0, isArchive = 0, isSystem = 0, isHidden = 0, isCompressed = 0, isEncrypted = 0;
            int state = 0;

            int length = attributes.Length;
            for (int i = 0; i < length; i++)
            {
                char c = attributes[i];
                switch (state)
                {
                    case 0:
                        {
                            switch (c)
                            {
                                case '+': state = 1; break;
                                case '-': state = 2; break;
                            }
                        }

                        break;
                    case 1:
                        {
                            switch (c)
                            {
                                case 'r': isReadOnly = 1; break;
                                case 'a': isArchive = 1; break;
                                case 's': isSystem = 1; break;
                                case 'h': isHidden = 1; break;
                                case 'c': isCompressed = 1; break;
                                case 'e': isEncrypted = 1; break;
                                    
                            }
                        }

                        // Back to waiting for a sign, so "+rh" sets ReadOnly only and the 'h' is
                        // skipped.
                        state = 0;
                        break;
                    case 2:
                        {
                            switch (c)
                            {
                                case 'r': isReadOnly = 2; break;
                                case 'a': isArchive = 2; break;
                                case 's': isSystem = 2; break;
                                case 'h': isHidden = 2; break;
                                case 'c': isCompressed = 2; break;
                                case 'e': isEncrypted = 2; break;
                            
                            }
                        }

                        state = 0;
                        break;
                }
            }

            switch (isReadOnly)
            {
                case 1: fAttrs |= FileAttributes.ReadOnly; break;
                case 2: fAttrs &= ~FileAttributes.ReadOnly; break;
            }

            switch (isArchive)
            {
                case 1: fAttrs |= FileAttributes.Archive; break;
                case 2: fAttrs &= ~FileAttributes.Archive; break;
            }

            switch (isSystem)
            {
                case 1: fAttrs |= FileAttributes.System; break;
                case 2: fAttrs &= ~FileAttributes.System; break;
            }

            switch (isHidden)
            {
                case 1: fAttrs |= FileAttributes.Hidden; break;
                case 2: fAttrs &= ~FileAttributes.Hidden; break;
            }

            switch (isCompressed)
            {
                case 1: fAttrs |= FileAttributes.Compressed; break;
                case 2: fAttrs &= ~FileAttributes.Compressed; break;
            }

            switch (isEncrypted)
            {
                case 1: fAttrs |= FileAttributes.Encrypted; break;
                case 2: fAttrs &= ~FileAttributes.Encrypted; break;
            }

            return fAttrs;
        }

        /// <summary>
        /// Turns a destination into a full file pattern, creating its folder if needed. An existing
        /// folder or a path ending in a separator gets "*" appended; a bare name like "*.txt" is
        /// placed under the current directory.
        /// </summary>
        protected string GetOutputDestinationPath(string outputDestinationPath)
        {
            // If the path does have an extension,
            // then it will NOT be considered a directory,
            // unless the path ends with a backslash.
            // More info -> http://msdn.microsoft.com/en-us/library/system.io.directory.exists.aspx
            if (Directory.Exists(outputDestinationPath) ||
                outputDestinationPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                outputDestinationPath = Path.Combine(outputDestinationPath, "*");
            }

            // Get the destination directory path. If the file has no directory in its path,
            // such as "*.txt", Path.GetDirectoryName method call will return a null or an empty string.
            // In that case, we assume the file will be created on current direcotry. Therefore, we do not
            // need to create a directory for that file.
            var destinationDirectoryPath = Path.GetDirectoryName(outputDestinationPath);
            if (!string.IsNullOrEmpty(destinationDirectoryPath))
            {
                // Check if the directory exist, if not create it.
                if (!Directory.Exists(destinationDirectoryPath))
                {
                    Directory.CreateDirectory(destinationDirectoryPath);
                }
            }
            else
            {
                outputDestinationPath = Path.Combine(Environment.CurrentDirectory, outputDestinationPath);
            }

            return outputDestinationPath;
        }

        /// <summary>
        /// Resolves a source that may be "folder\pattern|pattern" form; an existing folder becomes
        /// "folder\*". Throws FolderNotExist if the folder part is missing.
        /// </summary>
        protected string GetInputSourcePath(string inputSourcePath)
        {
            if (!inputSourcePath.Contains("|") && Directory.Exists(inputSourcePath))
            {
                inputSourcePath = Path.Combine(inputSourcePath, "*");
            }

            var pattern = inputSourcePath.Split('|');
            var inputSourceDirectoryPath = Path.GetDirectoryName(pattern[0]);

            if (!string.IsNullOrEmpty(inputSourceDirectoryPath))
            {
                if (!Directory.Exists(inputSourceDirectoryPath))
                {
                    throw new ActivityException(FileError.FolderNotExist, R.ErrorFolderNotExist_f, inputSourceDirectoryPath);
                }
            }
            else
            {
                if (!inputSourcePath.Contains("|"))
                {
                    inputSourcePath = Path.Combine(Environment.CurrentDirectory, inputSourcePath);
                }
                else
                {
                    // Plain concatenation here because Path.Combine would reject the '|' as an
                    // invalid path character on this framework.
                    inputSourcePath = Environment.CurrentDirectory + Path.DirectorySeparatorChar + inputSourcePath;
                }
            }

            return inputSourcePath;
        }

        /// <summary>
        /// Like GetInputSourcePath, but an existing folder is returned as is instead of getting
        /// "\*" appended.
        /// </summary>
        protected string GetInputSourceFolderPath(string inputSourcePath)
        {
            if (!inputSourcePath.Contains("|") && Directory.Exists(inputSourcePath))
            {
                return inputSourcePath;
            }

            if (!inputSourcePath.Contains("|") && 
                inputSourcePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                inputSourcePath = Path.Combine(inputSourcePath, "*");
            }            

            var pattern = inputSourcePath.Split('|');
            var inputSourceDirectoryPath = Path.GetDirectoryName(pattern[0]);

            if (!string.IsNullOrEmpty(inputSourceDirectoryPath))
            {
                if (!Directory.Exists(inputSourceDirectoryPath))
                {
                    throw new ActivityException(FileError.FolderNotExist, R.ErrorFolderNotExist_f, inputSourceDirectoryPath);
                }
            }
            else
            {
                if (!inputSourcePath.Contains("|"))
                {
                    inputSourcePath = Path.Combine(Environment.CurrentDirectory, inputSourcePath);
                }
                else
                {
                    inputSourcePath = Environment.CurrentDirectory + Path.DirectorySeparatorChar + inputSourcePath;
                }
            }

            return inputSourcePath;
        }

        /// <summary>
        /// A destination without wildcards is treated as a folder and created first, so it then
        /// gets "\*" appended below.
        /// </summary>
        protected string GetOutputDestinationFolderPath(string outputDestinationPath)
        {
            if (!outputDestinationPath.Contains("*") && 
                !outputDestinationPath.Contains("?") && 
                !Directory.Exists(outputDestinationPath))
            {
                Directory.CreateDirectory(outputDestinationPath);
            }

            // If the path does have an extension,
            // then it will NOT be considered a directory,
            // unless the path ends with a backslash.
            // More info -> http://msdn.microsoft.com/en-us/library/system.io.directory.exists.aspx
            if (Directory.Exists(outputDestinationPath) || 
                outputDestinationPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                outputDestinationPath = Path.Combine(outputDestinationPath, "*");
            }

            // Get the destination directory path. If the file has no directory in its path,
            // such as "*.txt", Path.GetDirectoryName method call will return a null or an empty string.
            // In that case, we assume the file will be created on current direcotry. Therefore, we do not
            // need to create a directory for that file.
            var destinationDirectoryPath = Path.GetDirectoryName(outputDestinationPath);
            if (!string.IsNullOrEmpty(destinationDirectoryPath))
            {
                // Check if the directory exist, if not create it.
                if (!Directory.Exists(destinationDirectoryPath))
                {
                    Directory.CreateDirectory(destinationDirectoryPath); 
                }
            }
            else
            {
                outputDestinationPath = Path.Combine(Environment.CurrentDirectory, outputDestinationPath);
            }

            return outputDestinationPath;
        }

        /// <summary>
        /// When merging is off and the destination folder exists, records the error on the
        /// construct and raises it through Muffle.
        /// </summary>
        protected void CheckFolderOptions(bool mergeIfFolderExist, FileConstruct fileConstruct)
        {
            if (!mergeIfFolderExist)
            {
                if (Directory.Exists(fileConstruct.Destination))
                {
                    fileConstruct.Result = FileError.FolderAlreadyExist;
                    fileConstruct.Error = string.Format(R.ErrorFolderAlreadyExist_f, fileConstruct.Destination);
                    Muffle(() => { throw new ActivityException(FileError.FolderAlreadyExist, fileConstruct.Error); });
                }
            }
        }

        /// <summary>
        /// Clears the given attributes only when all of them are set; XOR would otherwise turn on
        /// any that were off.
        /// </summary>
        protected void ToggleFileAttribute(string outputFileName, FileAttributes fileAttributes)
        {
            // Retrieving Current Archive Flag.
            if ((System.IO.File.GetAttributes(outputFileName) & fileAttributes) == fileAttributes)
                System.IO.File.SetAttributes(outputFileName, System.IO.File.GetAttributes(outputFileName) ^ fileAttributes);
        }

        protected void ToggleFolderAttribute(string outputFolderName, FileAttributes folderAttributes)
        {
            var directoryInfo = new DirectoryInfo(outputFolderName);
            if ((directoryInfo.Attributes & folderAttributes) == folderAttributes)
            {
                directoryInfo.Attributes = directoryInfo.Attributes ^ folderAttributes;
            }
        }

        /// <summary>
        /// Builds the target path for one input file from a destination pattern. With
        /// preserveFolderStructure the file's subfolder below the source folder is appended, so
        /// source "C:\in\*" and file "C:\in\a\x.txt" to "D:\out\*" gives "D:\out\a\x.txt".
        /// </summary>
        protected string GenerateOutputFileName(string inputSourcePath, string inputFile, string outputDestinationPath, bool preserveFolderStructure)
        {
            // The output folder name
            var newDestination = string.Empty;

            // Output path, folder or folder|file
            var destinationFolder = Path.GetDirectoryName(outputDestinationPath);
            // Output path, folder name or file name
            var destinationName = Path.GetFileName(outputDestinationPath);
            // Output path, file name with or without extension
            var destinationFileWOextension = Path.GetFileNameWithoutExtension(outputDestinationPath);
            // Output path, extension if available
            var destinationExt = Path.GetExtension(outputDestinationPath);

            if (preserveFolderStructure)
            {
                //take the input up to path '|'
                string folderPath = inputSourcePath;

                if (folderPath.IndexOf('|') > 0) folderPath = folderPath.Substring(0, folderPath.IndexOf('|'));

                //get the sourece directory for this file
                var sourceFolderPath = Path.GetDirectoryName(folderPath);

                //get the folder name for the file to be copied
                var folderStructure = Path.GetDirectoryName(inputFile);

                //replace the source path from the directory path for this file (C: permissions)
                folderStructure = folderStructure.Replace(sourceFolderPath, string.Empty);

                //append the folder to the desitinaton path; a source at a drive root leaves no
                //leading separator on the rest
                destinationFolder = Path.Combine(destinationFolder, folderStructure.TrimStart(Path.DirectorySeparatorChar));
            }

            // Check if the directory exist, if not create it.
            if (!Directory.Exists(destinationFolder))
            {
                Directory.CreateDirectory(destinationFolder);
            }

            if (string.IsNullOrEmpty(destinationName) || destinationName.Equals("*") || destinationName.Equals("*.*"))
            {
                // Yes, it is supposed to be destinationFolder and NOT destinationPath.
                newDestination = Path.Combine(destinationFolder, Path.GetFileName(inputFile));
            }
            else
            {
                // "*" keeps the input's name and ".*" its extension, so "*.bak" turns "x.txt" into
                // "x.bak".
                if (destinationFileWOextension.Equals("*"))
                    destinationFileWOextension = Path.GetFileNameWithoutExtension(inputFile);
                if (destinationExt.Equals(".*"))
                    destinationExt = Path.GetExtension(inputFile);
                if (!destinationFileWOextension.Contains("*") &&
                    !destinationFileWOextension.Contains("?") &&
                    !destinationExt.Contains("*") &&
                    !destinationExt.Contains("?"))
                {
                    newDestination = Path.Combine(destinationFolder, destinationFileWOextension + destinationExt);
                }
                else
                {
                    // Remaining wildcards are filled in character by character from the input
                    // name.
                    var destinationNewName = ResolveFileName(Path.GetFileName(inputFile), destinationName);
                    newDestination = Path.Combine(destinationFolder, destinationNewName);
                }
            }

            return newDestination;
        }

        /// <summary>
        /// Folder counterpart of GenerateOutputFileName; folder names are not split into name and
        /// extension.
        /// </summary>
        protected string GenerateOutputFolderName(string inputSourcePath, string inputFolder, string outputDestinationPath, bool preserveFolderStructure)
        {
            // The output folder name
            var newDestination = string.Empty;

            // Output path, folder or folder|file
            var destinationFolder = Path.GetDirectoryName(outputDestinationPath);
            // Output path, folder name or file name
            var destinationName = Path.GetFileName(outputDestinationPath);
            // Output path, file name with or without extension
            var destinationFileWOextension = Path.GetFileNameWithoutExtension(outputDestinationPath);
            // Output path, extension if available
            var destinationExt = Path.GetExtension(outputDestinationPath);

            if (preserveFolderStructure)
            {
                //take the input up to path '|'
                string folderPath = inputSourcePath;

                if (folderPath.IndexOf('|') > 0) folderPath = folderPath.Substring(0, folderPath.IndexOf('|'));

                //get the sourece directory for this file
                var sourceFolderPath = Path.GetDirectoryName(folderPath);

                //get the folder name for the file to be copied
                var folderStructure = Path.GetDirectoryName(inputFolder);

                //replace the source path from the directory path for this file (C: permissions)
                folderStructure = folderStructure.Replace(sourceFolderPath, string.Empty);

                //append the folder to the desitinaton path; a source at a drive root leaves no
                //leading separator on the rest
                destinationFolder = Path.Combine(destinationFolder, folderStructure.TrimStart(Path.DirectorySeparatorChar));
            }

            // Check if the directory exist, if not create it.
            if (!Directory.Exists(destinationFolder))
            {
                Directory.CreateDirectory(destinationFolder);
            }

            if (string.IsNullOrEmpty(destinationName) || destinationName.Equals("*"))
            {
                // Yes, it is supposed to be destinationFolder and NOT destinationPath.
                newDestination = Path.Combine(destinationFolder, Path.GetFileName(inputFolder));
            }
            else
            {
                var destinationNewName = ResolveFolderName(Path.GetFileName(inputFolder), destinationName);
                newDestination = Path.Combine(destinationFolder, destinationNewName);
            }

            return newDestination;
        }

        protected string ResolveFileName(string source, string destination)
        {
            var sb = new StringBuilder();

            // source:      *.dll, destination:     *log*.*
            // source:      *.dll, destination:     *log*
            // source:      *.dll, destination:     *.*log*
            // source:      *.dll, destination:     *.*?log*
            if (destination.StartsWith("*"))
            {
                var destination1 = destination.Substring(1);
                if (!destination1.Contains("*") &&
                    !destination1.Contains("?"))
                {
                    sb.Append(source);
                    sb.Append(destination1);
                    return sb.ToString();
                }
            }

            // source:      *.dll, destination:     log*.*
            // source:      *.dll, destination:     log*
            if (destination.EndsWith("*"))
            {
                // Prefix form: the prefix replaces the first characters of the source, so "log*"
                // on "app.dll" gives "log.dll"; if the base name is not longer than the prefix,
                // only the extension is kept after it.
                var destination1 = destination.Substring(0, destination.Length - 1);
                if (!destination1.Contains("*") &&
                    !destination1.Contains("?") &&
                    !destination1.Contains("."))
                {
                    var sourceFileWoExt = Path.GetFileNameWithoutExtension(source);
                    // Compares against the name without extension so the prefix never eats into
                    // the extension.
                    if (sourceFileWoExt.Length > destination1.Length)
                    {
                        sb.Append(destination1);
                        sb.Append(source.Substring(destination1.Length));
                        return sb.ToString();
                    }

                    sb.Append(destination1);
                    sb.Append(Path.GetExtension(source));
                    return sb.ToString();
                }
            }

            sb.Append(Resolve(Path.GetFileNameWithoutExtension(source), Path.GetFileNameWithoutExtension(destination)));
            sb.Append(Resolve(Path.GetExtension(source), Path.GetExtension(destination)));
            return sb.ToString();
        }

        protected string ResolveFolderName(string source, string destination)
        {
            var sb = new StringBuilder();

            // source:      *.dll, destination:     *log*.*
            // source:      *.dll, destination:     *log*
            // source:      *.dll, destination:     *.*log*
            // source:      *.dll, destination:     *.*?log*
            if (destination.StartsWith("*"))
            {
                var destination1 = destination.Substring(1);
                if (!destination1.Contains("*") &&
                    !destination1.Contains("?"))
                {
                    sb.Append(source);
                    sb.Append(destination1);
                    return sb.ToString();
                }
            }

            // source:      *.dll, destination:     log*.*
            // source:      *.dll, destination:     log*
            if (destination.EndsWith("*"))
            {
                var destination1 = destination.Substring(0, destination.Length - 1);
                if (!destination1.Contains("*") &&
                    !destination1.Contains("?"))
                {
                    if (source.Length > destination1.Length)
                    {
                        sb.Append(destination1);
                        sb.Append(source.Substring(destination1.Length));
                        return sb.ToString();
                    }

                    sb.Append(destination1);
                    return sb.ToString();
                }
            }

            sb.Append(Resolve(source, destination));
            return sb.ToString();
        }

        /// <summary>
        /// Merges a wildcard pattern with a source name: '?' takes the source character at the same
        /// index, literal characters are copied, and only the first '*' takes effect, inserting the
        /// source tail.
        /// </summary>
        protected string Resolve(string source, string destination)
        {
            StringBuilder result = new StringBuilder();

            bool replaced = false;
            int pos = 0;
            for (int i = 0; i < destination.Length; i++)
            {
                if (destination[i] == '?')
                {
                    if (!replaced && i < source.Length)
                    {
                        result.Insert(pos, source[i]);
                        ++pos;
                    }
                }
                else if (destination[i] == '*')
                {
                    if (!replaced && i < source.Length)
                    {
                        result.Append(source.Substring(pos, source.Length - i));
                        pos += source.Length - i;
                        replaced = true;
                    }
                }
                else
                {
                    result.Insert(pos, destination[i]);
                    ++pos;
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Deletes a folder tree; attributes are reset to Normal first so read-only files can be
        /// deleted.
        /// </summary>
        public static void DeleteDirectory(string target_dir)
        {
            string[] files = Directory.GetFiles(target_dir);
            string[] dirs = Directory.GetDirectories(target_dir);

            foreach (string file in files)
            {
                System.IO.File.SetAttributes(file, FileAttributes.Normal);
                System.IO.File.Delete(file);
            }

            foreach (string dir in dirs)
            {
                DeleteDirectory(dir);
            }

            Directory.Delete(target_dir, false);
        }

        /// <summary>
        /// Empties a folder tree of files but leaves every folder, including the root, in place.
        /// </summary>
        public static void DeleteAllFilesAndFolders(string target_dir)
        {
            string[] files = Directory.GetFiles(target_dir, "*");
            string[] dirs = Directory.GetDirectories(target_dir, "*");

            foreach (string file in files)
            {
                System.IO.File.SetAttributes(file, FileAttributes.Normal);
                System.IO.File.Delete(file);
            }

            foreach (string dir in dirs)
            {
                DeleteAllFilesAndFolders(dir);
            }
        }

        /// <summary>
        /// Applies the attribute string to every file and subfolder recursively, checking for an
        /// abort before each file.
        /// </summary>
        protected void SetDirectoryAttributes(DirectoryInfo source, string attributes)
        {
            foreach (FileInfo fi in source.GetFiles())
            {
                if (IsTaskAborting) throw new AmAbortException();

                System.IO.File.SetAttributes(fi.FullName, InitFileAttributes(fi.Attributes, attributes));
            }

            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                diSourceSubDir.Attributes = InitFileAttributes(diSourceSubDir.Attributes, attributes);
                SetDirectoryAttributes(diSourceSubDir, attributes);
            }
        }
    }
}
