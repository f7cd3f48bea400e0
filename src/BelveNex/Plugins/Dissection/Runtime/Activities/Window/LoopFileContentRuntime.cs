/*
 * Loops over pieces of a text file, either its lines or the text between a chosen delimiter, and
 * assigns one piece per iteration to the result variable. Reset reads the whole file into a
 * LoopParam stored as the loop parameter. MoveNext advances its Index, and ExecuteIteration reads
 * the item at that Index, so it relies on MoveNext having placed Index on a valid item. Index
 * starts at -1 so the first MoveNext lands on item 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Plugins.File.Binders.File;
using AmR = BelveNex.Resources.Plugins.File.R;

using BelveNexEnums = BelveNex.Plugins.File.Actions;
using FileConst = BelveNex.Plugins.File.Actions.FileError;
using BelveNex.Plugins.File.Activities.File;
using BelveNex.Plugins.File.Runtime;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.Window
{
    [ActivityRuntime(Executes = typeof(LoopFileContentActivity))]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class LoopFileContentRuntime : LoopingActivityRuntime 
    {
        #region LoopingActivityRuntime Implementation

        protected override void Reset(LoopArgs args)
        {
            LoopFileContentBinder loopFileContentBinder = (LoopFileContentBinder)args.Binder;

            Log(AmR.LoopingFileContents, loopFileContentBinder.File, loopFileContentBinder.Delimiter);

            // An abort requested before the loop starts is raised here, before the file is opened.
            if (IsTaskAborting)
                throw new AmAbortException();

            Progress = 35;
            
            if( !System.IO.File.Exists(loopFileContentBinder.File) )
                throw new MissingFileException(loopFileContentBinder.File);

            Encoding encoding = BelveNex.Plugins.File.Runtime.Utilities.GetFileEncoding(loopFileContentBinder.Encoding);

            List<string> fileContentToLooping = new List<string>();

            if( loopFileContentBinder.Delimiter == BelveNexEnums.Delimiters.Newline )
            {
                // Load all individual lines from the file into
                using( StreamReader sr = new StreamReader(loopFileContentBinder.File, encoding) )
                {
                    // ReadLine treats \n, \r\n and \r as line ends and returns null only at end of
                    // file, so blank lines inside the file become empty items but a trailing
                    // newline adds none.
                    while( true )
                    {
                        string content = sr.ReadLine();
                        if( content == null )
                            break;

                        fileContentToLooping.Add(content);
                    }
                }
            }
            else
            {
                // A delimiter value matching none of the cases, or an empty custom delimiter,
                // leaves this empty, and Split then falls back to splitting on white space.
                string delimiter = string.Empty;

                if (loopFileContentBinder.Delimiter == BelveNexEnums.Delimiters.Comma)
                    delimiter = ",";
                else if (loopFileContentBinder.Delimiter == BelveNexEnums.Delimiters.SemiColon)
                    delimiter = ";";
                else if (loopFileContentBinder.Delimiter == BelveNexEnums.Delimiters.Space)
                    delimiter = " ";
                else if (loopFileContentBinder.Delimiter == BelveNexEnums.Delimiters.Tab)
                    delimiter = "\t";
                else if (loopFileContentBinder.Delimiter == BelveNexEnums.Delimiters.Custom)
                    delimiter = loopFileContentBinder.CustomDelimiter;

                string[] delimiters = new string[] { delimiter };
                using (StreamReader sr = new StreamReader(loopFileContentBinder.File, encoding))
                {
                    string fileContent = sr.ReadToEnd();
                    // StringSplitOptions.None keeps empty pieces, so "a,,b," split on a comma
                    // yields "a", "", "b" and "", four iterations.
                    string[] contents = fileContent.Split(delimiters,
                                                    StringSplitOptions.None);
                    if (contents != null)
                    {
                        fileContentToLooping.AddRange(contents);
                    }
                }
            }

            Progress = 60;

            // The remaining 40 progress points are split with integer division: 8 items give 5
            // each and reach 100, 3 items give 13 each and stop at 99, and more than 40 items give
            // 0.
            int increment = 1;
            if (fileContentToLooping.Count != 0)
                increment = (100 - Progress) / fileContentToLooping.Count;

            args.LoopParameter = new LoopParam()
            {
                Index = -1,
                Items = fileContentToLooping,
                Increment = increment
            };
        }

        protected override bool MoveNext(LoopState state)
        {
            LoopParam lParam = (LoopParam)state.LoopParameter;

            // Return 'true' if there are more elements to move to
            return (++lParam.Index < lParam.Items.Count);
        }

        protected override void ExecuteIteration(LoopState state)
        {
            LoopParam lParam = (LoopParam)state.LoopParameter;
            LoopFileContentBinder loopActivityBinder = (LoopFileContentBinder)state.Binder;

            Progress += lParam.Increment;

            string item = lParam.Items[lParam.Index];

            UpdateVariable(loopActivityBinder.ResultVariable, item);
        }

        #endregion

        #region -- Loop Parameters --

        private class LoopParam
        {
            public List<string> Items { get; set; }
            public int Increment { get; set; }
            public int Index { get; set; }
        }

        #endregion
    }
}
