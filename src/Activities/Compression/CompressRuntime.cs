/*
 * Builds a compression job from the activity's binder and hands it to a compression client.
 * ExecuteStep copies the resolved source, archive path, level, password and option flags into a
 * TypeConfig. It adds a default extension when the archive name has none. It turns the source into
 * a concrete file list through GetFileList, which maps the binder's mask, regex, date and
 * attribute filters onto a FilterConstruct for FileFilter. The compress call runs through
 * ThreadExecution with this runtime passed in, and progress is reported at 30 before it and 90
 * after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelveNex.Plugins.File.Binders.Compression;
using BelveNex.Plugins.File.Constructs;
using BelveNex.Plugins.File.Core;
using BelveNex.Plugins.File.Activities.Compression;
using BelveNex.Plugins.Runtime;
using BelveNex.Utilities.v10.Filter;
using BelveNex.Resources.Plugins.File;

namespace BelveNex.Plugins.File.Runtime.Activities.Compression
{
    [ActivityRuntime(Executes = typeof(CompressActivity))]
    public class CompressRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var client = new CompClient();
            var rtBinder = args.Binder as CompressBinder;
            var config = new TypeConfig(rtBinder.Type) {source = rtBinder.RSource, archivefile = rtBinder.RArchiveFile};

            //If file format type not given in params then set archive file as its default type.
            var extension = Path.GetExtension(config.archivefile);
            // With no extension, the one registered for the binder's Type in FormatInfo is
            // applied; for example "out" with a formatAttrib of "zip" becomes "out.zip".
            if (string.IsNullOrEmpty(extension))
            {
                var zipconfig = new FormatInfo();
                var formatType = zipconfig.dic[rtBinder.Type]; //Gets the format of assigned Type.
                config.archivefile = Path.ChangeExtension(config.archivefile, formatType.formatAttrib);
            }
            //For compression level of default and maximum
            if (rtBinder.Compressionlvl == config.minlvl.ToString()) rtBinder.Compressionlvl = config.actualmin.ToString();
            if (rtBinder.Compressionlvl == config.maxlvl.ToString()) rtBinder.Compressionlvl = config.actualmax.ToString();

            // TryParse leaves 0 when the text is not an integer, so an unparseable level becomes
            // level 0 rather than an error.
            int.TryParse(rtBinder.Compressionlvl, out int _compressionlvl);
            config.complvl = _compressionlvl;

            // Null is stored when the flag is off, so a Password value left in the binder is not
            // used.
            if (rtBinder.bpassword)
            {
                config.password = rtBinder.Password;
            }
            else
            {
                config.password = null;
            }
            //Get result
            var result = GetFileList(config.source, rtBinder);
            config.fileList = result;
            config.bappend = rtBinder.Append;
            config.brecsubdir = rtBinder.IncludeSubFolders;
            config.boverwrite = rtBinder.OverwriteIfExist;
            config.bfolderstruct = rtBinder.PreserveFolderStructure;
            config.mask = rtBinder.ExcludeMask;
            config.bnewer = rtBinder.HasIfNewerThan;
            config.bArchiveAttributeOff = rtBinder.ResetArchiveFlag;

            if (rtBinder.PreserveFolderStructure)
            {
                // The resolved source is split on '|' and every part of the folder before the last
                // separator is kept, so "C:\data\in\*|x" gives a relative root of "C:\data\in\".
                var parts = rtBinder.RSource.Split('|');
                //Take absolute input path until "*|" part.
                var dirs = parts[0].Split('\\', Path.DirectorySeparatorChar);
                // GetUpperBound(0) is the last index, so the final segment (the file pattern) is
                // dropped and each kept folder gets a trailing backslash; the += appends to
                // whatever relativePath already holds.
                for (int i = 0; i < dirs.GetUpperBound(0); i++)
                {
                    config.relativePath += dirs[i] + "\\";
                }
            }

            //logging message
            Log(R.CompStart);
            Progress = 30;

            // The end log and Progress = 90 run only after Execute returns, so they are skipped if
            // it throws.
            ThreadExecution.Execute(() => client.compress(config, this), this);
            Progress = 90;
            Log(R.CompEnd);
        }

        /// <summary>
        /// Date expressions go through Convert.ToDateTime, which throws on unparseable text, and
        /// attribute filters apply only when AttributeFilter is non-empty; the catch rethrows
        /// unchanged.
        /// </summary>
        protected List<string> GetFileList(string inputPath, CompressBinder binder)
        {
            var result = new List<string>();
            try
            {
                FilterConstruct filter = new FilterConstruct();
                filter.Source = inputPath;
                filter.SubFolder = binder.IncludeSubFolders;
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
            }
            catch
            {
                throw;
            }
            return result;
        }
    }
}
