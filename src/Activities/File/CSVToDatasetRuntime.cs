/*
 * Reads a delimited text file into a dataset variable. ExecuteStep maps the binder's delimiter
 * choice to text through ConvertDelimiter. It then parses the file with CSVReader, splitting on
 * the first character of that text, and collects each record's fields. SaveIntoDataset turns them
 * into either a header-named or a generated-column DataSet and stores it through CreateDataset. An
 * empty file and a numeric header are reported as their own ActivityExceptions, and every other
 * failure is wrapped into the invalid-contents error. ParseCSV and DetectDelimiter split lines on
 * a delimiter string and pick a delimiter from character counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using BelveNex.Plugins.Runtime;
using BelveNex.Utilities.v10;
using AmlParam = BelveNex.Plugins.Runtime.AmlParam;

using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Binders.File;
using BelveNex.Plugins.Types;
using BelveNex.Plugins.File.Activities.File;
using R=BelveNex.Resources.Plugins.File.R;

namespace BelveNex.Plugins.File.Runtime.Activities.File
{
    [ActivityRuntime(Executes = typeof(CSVToDatasetActivity))]


    public class CSVToDatasetRuntime : ActivityRuntime
    {
        /// <summary>
        /// Converts the CSV to dataset.
        /// </summary>
        /// <param name="args">The execute arguments.</param>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as CSVToDatasetBinder;
            string source = binder.RSource;
            string datasetName = binder.RDataset;
            bool isRowHeader = binder.IsRowHeader;
            string delimiter = string.Empty;
            
            try
            {
                ConvertDelimiter(binder.Delimiter, binder.CustomDelimiter, out delimiter);
                Log(R.ActivityRunningCSV2Dataset, source, datasetName);
                Progress = 30;

                //Code to parse CSV file and save it as datatabe, and transfer Datatable to dataset
                var reader = new CSVReader();
                var rslt   = new List<IList<string>>();
                Progress = 60;
                // Only array[0] is passed to the reader, so a custom delimiter such as "||" splits
                // on "|". An empty delimiter makes array[0] throw IndexOutOfRangeException and a
                // null one throws at ToCharArray; the general catch below wraps both.
                var array = delimiter.ToCharArray();               

                // The lambda appends each record's field list to rslt, and rslt is read after
                // Execute returns; this runtime instance is passed as the second argument.
                ThreadExecution.Execute(() =>
                {
                    foreach (IList<string> fields in reader.FromFile(source, array[0]))
                    {
                        rslt.Add(fields);
                    }
                }, this);

                // A file with no records leaves rslt empty and is reported with the source path
                // instead of being stored as an empty dataset.
                if (rslt != null && rslt.Count() > 0)
                {
                    SaveIntoDataset(datasetName, rslt, isRowHeader);
                }
                else
                {
                    throw new ActivityException(FileError.CSVToDataset_InvalidContents, R.ErrorCSVtoDataset_f, source);
                }

                Progress = 90;
            }
            catch (ActivityException)
            {
                // The activity's own errors, such as the empty-file and numeric-header cases, are
                // rethrown unchanged so the general catch does not rewrap them.
                throw;
            }
            catch (Exception exp)
            {
                //ActivityException wraps it into a concrete message
                throw new ActivityException(FileError.CSVToDataset_InvalidContents, R.ErrorCSVtoDataset_f, exp.Message);
            }
        }

        /// <summary>
        /// Builds the DataSet from the parsed records and stores it under datasetName. With
        /// isRowHeader the first record supplies the column names and is not added as data;
        /// otherwise names come from CreateColumnHeaders and every record becomes a row. parsed
        /// must hold at least one record, which ExecuteStep checks before calling.
        /// </summary>
        private void SaveIntoDataset(string datasetName, List<IList<string>> parsed, bool isRowHeader)
        {
            DataSet dataset;            
            if (isRowHeader)
            {
                foreach(var val in parsed[0])
                {
                    int cVal;
                    // Any header cell that parses as an int rejects the whole file. "Id,Name"
                    // passes and "1,Name" throws HeaderTypeError, while "1.5" passes because it is
                    // not an int.
                    if (int.TryParse(val, out cVal))
                    {
                        throw new ActivityException(FileError.CSVToDataset_HeaderTypeError, R.ErrorHeaderHasNumeric);
                    }
                }
                var headers = new string[parsed[0].Count];
                
                parsed[0].CopyTo(headers, 0);
                dataset = new DataSet(headers);
                // rowCount only marks the first record, so that record is skipped as data.
                var rowCount = 0;
                foreach (var row in parsed)
                {                    
                    var list = row;
                    if (rowCount != 0)
                    {
                        var items = new string[list.Count];
                        list.CopyTo(items, 0);
                        dataset.AddRow(items);
                    }
                    rowCount++;
                }
            }
            else
            {
                var colHeaders = CreateColumnHeaders(parsed);
                dataset = new DataSet(colHeaders);
              
                foreach (var row in parsed)
                {
                    var list = row;
                    var items = new string[list.Count];
                    list.CopyTo(items, 0);
                    dataset.AddRow(items);
                }
            }
            CreateDataset(datasetName, dataset);
        }

        /// <summary>
        /// The column count is the field count of the widest record. Records of 2, 3 and 1 fields
        /// give Column1, Column2 and Column3, and an empty list gives no names.
        /// </summary>
        private string[] CreateColumnHeaders(List<IList<string>> parsed)
        {
            int colSize = 0;
            foreach (var row in parsed)
            {
                if (row.Count > colSize)
                {
                    colSize = row.Count;
                }
            }
            string[] colHeaders = new string[colSize];
            for(int i = 0; i < colSize; i++)
            {
                colHeaders[i] = "Column" + (i + 1).ToString();
            }
            return colHeaders;
        }

        /// <summary>
        /// Each of the four named choices maps to fixed text. Any other value takes the custom
        /// delimiter exactly as given, even when it is null or empty.
        /// </summary>
        private void ConvertDelimiter(CSVDelimiters delimiterType, string customdelimit, out string delimiter)
        {
            if (delimiterType == CSVDelimiters.Comma)
                delimiter = ",";
            else if (delimiterType == CSVDelimiters.Semicolon)
                delimiter = ";";
            else if (delimiterType == CSVDelimiters.Tab)
                delimiter = "\t";
            else if (delimiterType == CSVDelimiters.Space)
                delimiter = " ";
            else
            {
                delimiter = customdelimit;
            }
        }
        /// <summary>
        /// To parse simple csv
        /// </summary>
        /// <param name="delimiter"></param>
        /// <param name="fpath"></param>
        /// <returns></returns>
        private List<object[]> ParseCSV(string delimiter, string fpath)
        {
            string[] fields;
            List<object[]> parsed = new List<object[]>();
            // Each line is split on the whole delimiter string and empty entries are kept, so
            // "a,,b" with "," gives the three fields "a", "" and "b". The reader is disposed once
            // the loop ends.
            string[] stringSeparators = new string[] { delimiter };
            using (StreamReader fsRead = new StreamReader(fpath))
            {
                string tempRead;

                while ((tempRead = fsRead.ReadLine()) != null)
                {
                    fields = tempRead.Split(stringSeparators, StringSplitOptions.None);
                    parsed.Add(fields);
                }

            }
            return parsed;
        }

        /// <summary>
        /// Detects a CSV delimiter by searching for any supplied character whose total
        /// number of occurrences is a multiple of the number of lines.
        /// </summary>
        /// <param name="lines">The lines to search for a delimiter.</param>
        /// <param name="delimiters">The delimiters to search for.</param>
        /// <returns>Returns the detected delimiter; if a delimiter was not located, returns NULL.</returns>
        public string DetectDelimiter(IEnumerable<string> lines, IEnumerable<char> delimiters)
        {
            // A character repeated in delimiters makes Dictionary.Add throw ArgumentException.
            var delimFrequency = new Dictionary<char, int>();
            //First, initialize the dictionary
            delimiters.ToList().ForEach(curDelim => delimFrequency.Add(curDelim, 0));

            // The loop runs over a copy of the entries, so the dictionary itself can be written
            // inside it.
            delimFrequency.ToList().ForEach(curDelim =>
            {
                //Next, fill it with the counts of each
                delimFrequency[curDelim.Key] = lines.Sum(line => line.Count(p => p == curDelim.Key));
            });
            //Lastly, keep those whose count is a multiple of the line count, most frequent first
            var rslt = delimFrequency.Where(f => f.Value > 0 && (f.Value % lines.Count() == 0)).OrderByDescending(f => f.Value).ToList();
            // For the lines "a,b;c" and "d,e", ',' occurs 2 times, a multiple of the 2 lines, and
            // ';' occurs once, so "," is returned. With no lines every count is 0, and because the
            // Value > 0 test runs first, the modulo by a zero line count is never reached.
            if (rslt.Count() > 0)
            {
                return rslt.First().Key.ToString();
            }
            return null;
        }
    }
}
