/*
 * Decides a conditional branch by checking whether two existing files agree on one chosen
 * property. The property can be size, creation, last-write or last-access time, the attribute set,
 * or a checksum of the chosen type. Evaluate checks that both paths exist, reads them through
 * FileInfo, and returns true only when the chosen property matches. A compare type not handled by
 * the switch leaves the result false.
 */
using BelveNex.Plugins.Runtime;
using BelveNex.Utilities.v10.Checksum;

using System;
using System.IO;

using BelveNexEnums = BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Activities.File;
using BelveNex.Plugins.File.Binders.File;
using AmR = BelveNex.Resources.Plugins.File.R;

namespace BelveNex.Plugins.File.Runtime.Activities.File
{
    [ActivityRuntime(Executes = typeof(IfCompareFilesActivity))]
    public class IfCompareFilesRuntime : ConditionalActivityRuntime
    {
        #region ConditionalActivityRuntime implimentation
        protected override bool Evaluate(EvaluateArgs args)
        {
            AmlParam param = args.Parameters;

            IfCompareFilesBinder binder = args.Binder as IfCompareFilesBinder;

            string fileA = binder.FileA;
            string fileB = binder.FileB;
            BelveNexEnums.FileCompareType compareType = binder.CompareType;
            ChecksumTypes checkSumType = binder.CheckSumType;

            Log(AmR.ActivityRunningIfCompareFiles, fileA, fileB);
             
            // File A is checked first, so when both files are missing the error names only fileA.
            if (!System.IO.File.Exists(fileA))
            {
                throw new ActivityException(BelveNexEnums.FileError.ErrorFileNotExist,
                                            AmR.ErrorFileNotExist_f,
                                            fileA);
            }

            if (!System.IO.File.Exists(fileB))
            {
                throw new ActivityException(BelveNexEnums.FileError.ErrorFileNotExist,
                                            AmR.ErrorFileNotExist_f,
                                            fileB);
            }

            Progress = 30;
            bool result = false;
            // Abort and plugin exceptions leave this block unchanged; other failures, such as an
            // I/O error while reading a file, become a file-system ActivityException with the
            // original message.
            try
            {
                FileInfo fiFile1 = new FileInfo(fileA);
                FileInfo fiFile2 = new FileInfo(fileB);

                switch (compareType)
                {
                    case BelveNexEnums.FileCompareType.Size:
                        if (fiFile1.Length == fiFile2.Length)
                        {
                            result = true;
                        }
                        break;

                    case BelveNexEnums.FileCompareType.CreatedOn:
                        // DateTime.Equals compares ticks only, so the times must agree to the
                        // tick, and the Kind of each value plays no part.
                        if (fiFile1.CreationTime.Equals(fiFile2.CreationTime))
                        {
                            result = true;
                        }
                        break;

                    case BelveNexEnums.FileCompareType.ModifiedOn:
                        if (fiFile1.LastWriteTime.Equals(fiFile2.LastWriteTime))
                        {
                            result = true;
                        }
                        break;

                    case BelveNexEnums.FileCompareType.AccessedOn:
                        if (fiFile1.LastAccessTime.Equals(fiFile2.LastAccessTime))
                        {
                            result = true;
                        }
                        break;

                    case BelveNexEnums.FileCompareType.Attributes:
                        // Attributes are compared as a whole flag set, so the files match only
                        // when every flag agrees; one file marked Archive and the other not gives
                        // false.
                        if (fiFile1.Attributes.Equals(fiFile2.Attributes))
                        {
                            result = true;
                        }
                        break;

                    case BelveNexEnums.FileCompareType.CheckSum:
                        string checkSumA = FileChecksum.GetFileChecksum(fileA, checkSumType);
                        string checkSumB = FileChecksum.GetFileChecksum(fileB, checkSumType);

                        // The two checksum strings are compared with ordinal, case-sensitive
                        // string equality.
                        if (checkSumA.Equals(checkSumB))
                        {
                            result = true;
                        }
                        break;
                }
                Progress = 90;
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
                throw new ActivityException(BelveNexEnums.FileError.ErrorFileSystemFailed,
                                            AmR.ErrorFileSystemFailed_f, 
                                            ex.Message);
            }

            return result;
        }        
        #endregion
    }
}
