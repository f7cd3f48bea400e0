/*
 * Checks an archive and reports whether its files pass verification. ExecuteStep copies the
 * archive path and password from the binder into a TypeConfig. It rejects the call when required
 * parameters are not filled and a result target is missing or blank. It then builds the expected
 * file list with a file filter and runs CompClient.Verify through ThreadExecution. The outcome
 * goes to a boolean variable, a per-file dataset, or both.
 */
using BelveNex.Plugins;
using BelveNex.Plugins.File.Activities.Compression;
using BelveNex.Plugins.File.Binders.Compression;
using BelveNex.Plugins.File.Constructs;
using BelveNex.Plugins.File.Core;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Utilities.v11.Filter;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace BelveNex.Plugins.File.Runtime.Activities.Compression
{
    [ActivityRuntime(Executes = typeof(VerifyActivity))]
    public class VerifyRuntime : ActivityRuntime
    {
        #region Protected Methods

        protected override void ExecuteStep(ExecuteArgs args)
        {
            VerifyBinder binder = args.Binder as VerifyBinder;

            TypeConfig construct = new TypeConfig(binder.Type);
            construct.archivefile = binder.RArchiveFile;

            // RESULTVARIABLE is reported first: when neither parameter is present, or the variable
            // is present but blank. RESULTDATASET is reported only if the variable check passes.
            if (!binder.IsRequiredParameterFilled)
            {
                bool rvMissing = !args.Parameters.Has("RESULTVARIABLE") &&
                                 !args.Parameters.Has("RESULTDATASET");

                bool rvPresentButEmpty = args.Parameters.Has("RESULTVARIABLE") &&
                                         string.IsNullOrWhiteSpace(binder.ResultVariable);

                bool rdPresentButEmpty = args.Parameters.Has("RESULTDATASET") &&
                                         string.IsNullOrWhiteSpace(binder.ResultDataset);

                if (rvMissing || rvPresentButEmpty)
                {
                    throw new MissingRequiredParameterException("RESULTVARIABLE");
                }
                else if (rdPresentButEmpty)
                {
                    throw new MissingRequiredParameterException("RESULTDATASET");
                }
            }

            // An empty or missing password leaves the value null, never an empty string.
            construct.password = null;
            if (!string.IsNullOrEmpty(binder.Password))
                construct.password = binder.Password;

            // This list sets the expected count that the verify result is compared against below.
            List<string> outList = GetFileList(construct.archivefile);
            construct.fileList = outList;

            this.Log("Validation starts..");
            this.Progress = 30;

            ThreadExecution.Execute(() =>
            {
                Dictionary<string, bool> verifyResult = new CompClient().Verify(construct, this);

                // The count check makes files without a result fail the archive. For example, 3
                // listed files with 2 true results gives false. An empty list with an empty result
                // gives true, since All is true on no items.
                bool isVerified = (verifyResult.Count == construct.fileList.Count &&
                                    verifyResult.All(x => x.Value == true));

                // Each output is written only when its target name is non-blank.
                if (!string.IsNullOrWhiteSpace(binder.RResultVariable))
                    this.UpdateVariable(binder.RResultVariable, isVerified);

                if (!string.IsNullOrWhiteSpace(binder.RResultDataset))
                {
                    //Create a dataset to store the verification result of each file.
                    DataSet report = new DataSet(new[] { "File", "Verified" });
                    // Rows follow the verify result, so a listed file that got no result gets no
                    // row.
                    foreach (var result in verifyResult)
                    {
                        report.AddRow(result.Key, result.Value);
                    }

                    CreateDataset(binder.RResultDataset, report);
                }

            }, this);

            this.Progress = 90;
            this.Log("Validation completed.. leaving validation module..");


        }

        private List<string> GetFileList(string inputPath)
        {
            FilterConstruct fc = new FilterConstruct() { Source = inputPath };
            FileFilter ff = new FileFilter() { StopExecution = false };
            List<string> lf = ff.GetFileList(fc);
            return lf;
        }
        #endregion
    }
}
