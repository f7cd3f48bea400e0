/*
 * Computes a checksum of a file and stores it in a variable. The binder's CheckSumType is
 * converted to Checksum.ChecksumTypes. The file's existence is checked before any hashing, and
 * Checksum.FileChecksum produces the text that UpdateVariable writes to the result variable.
 */
using BelveNex.Plugins.Runtime;
using BelveNex.Utilities.v10;
using System;

using System.IO;

using BelveNex.Plugins.File.Binders.File;
using BelveNex.Plugins.Types;
using BelveNex.Plugins.File.Activities.File;
using BelveNex.Plugins.File.Actions;
using R=BelveNex.Resources.Plugins.File.R;

namespace BelveNex.Plugins.File.Runtime.Activities.File
{
    [ActivityRuntime(Executes = typeof(CalculateFileChecksumActivity))]


    public class CalculateFileChecksumRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as CalculateFileChecksumBinder;
            AmlParam param = args.Parameters;
            
            string file = binder.RFile;
            string resultVar = binder.RResultVariable;
            CheckSumType type = binder.ChecksumAlgorithm;
            Checksum.ChecksumTypes checksumType = type;
            Log(R.ActivityRunningCalculateFileChecksum, file, checksumType, resultVar);
            // The missing-file error is thrown before the try, so it reaches the caller as it is.
            if (!System.IO.File.Exists(file))
            {
                throw new ActivityException(FileError.FileNotFound, R.ErrorFileNotExist_f, file);
            }
            string result = string.Empty;
            try
            {
                result = Checksum.FileChecksum.GetFileChecksum(file, checksumType);        
            }
            catch (AmAbortException)
            {
                // Abort and BelveNex exceptions pass through unchanged, while any other failure
                // becomes a DescribedError that carries only its message.
                throw;
            }
            catch (BelveNexException)
            {
                throw;
            }
            catch(Exception ex)
            {
                throw new ActivityException(FileError.DescribedError, R.ErrorFileSystemFailed_f, ex.Message);
            }
            
            // The variable is written only after a successful checksum; every failure path before
            // this leaves it untouched.
            UpdateVariable(resultVar, result);
                Progress = 90;
            
        }
    }
}
