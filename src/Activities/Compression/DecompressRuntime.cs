/*
 * Runs a decompress step. It copies the binder's archive path, destination, password, overwrite,
 * exclude mask and folder-structure settings into a TypeConfig, builds a filtered file list from
 * the archive path, and passes the config to CompClient.decompress on ThreadExecution. Progress is
 * set to 30 before extraction and to 90 after it returns.
 */
using System;
using System.Collections.Generic;

using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Activities.Compression;
using BelveNex.Plugins.File.Binders.Compression;
using BelveNex.Plugins.File.Core;
using BelveNex.Resources.Plugins.File;
using BelveNex.Utilities.v10.Filter;
using BelveNex.Plugins.File.Constructs;

namespace BelveNex.Plugins.File.Runtime.Activities.Compression
{
	[ActivityRuntime( Executes = typeof( DecompressActivity ) )]
    public class DecompressRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var processParams = args.Parameters;

            CompClient client = new CompClient();
            var binder = args.Binder as DecompressBinder;

            // The binder's Type goes to the constructor. Every other setting is assigned
            // afterwards, so all of them must be set before the decompress call below.
            TypeConfig config = new TypeConfig(binder.Type);
            
            config.archivefile = binder.RArchiveFile;
            config.destination = binder.RDestination;
            // Ensures a trailing backslash. For example, C:\out becomes C:\out\, while C:\out\ is
            // left unchanged.
            if (!config.destination.EndsWith("\\"))
            {
                config.destination = config.destination + "\\";
            }

            // An empty password is stored as null, so the client sees a single value for "no
            // password".
            config.password = null;
            if (!String.IsNullOrEmpty(binder.Password))
            {
                config.password = binder.Password;
            }
                          
            // The filter's source is the archive path itself, with the binder's exclude mask and
            // regular expression applied to it.
            List<String> fileList = GetFileList(config.archivefile, binder);

            config.fileList = fileList;
            config.brecsubdir = true;
            config.boverwrite = binder.OverwriteIfExist;
            config.mask = binder.ExcludeMask;
            config.bfolderstruct = binder.PreserveFolderStructure;
            
            // Decompress-------------------------------------
            Log("Decompression starts..");
            Progress = 30;

            // decompress receives this runtime along with the config. Progress moves to 90 only
            // after Execute returns.
            ThreadExecution.Execute(() =>
            {
                client.decompress(config, this);
            }, this);
            Progress = 90;

            Log("Decompression completed.. leaving decompress module..");
          

        }

        protected List<String> GetFileList(string inputPath, DecompressBinder binder)
        {
            List<String> retValue = new List<String>();
           
            FilterConstruct filterConstruct = new FilterConstruct();
            FileFilter fFilter = new FileFilter();

            filterConstruct.Source = inputPath;
            filterConstruct.ExcludeMask = binder.ExcludeMask;
            filterConstruct.RegularExpression = binder.ExcludeRegularExpression;


            fFilter.StopExecution = false;
            retValue = fFilter.GetFileList(filterConstruct); 
          

            return retValue;
        }

    }
}
