/*
 * Writes a dataset variable out as a delimited text file. ExecuteStep first handles an existing
 * target file, then maps the delimiter choice through ConvertDelimiter. It reads the dataset's
 * column names and row count through expression evaluation. For each row it sets the dataset's
 * CurrentRow, reads every column by name and joins the values with the delimiter. All text goes to
 * the file in one WriteAllText call at the end, and nothing is written when no variable of that
 * name exists. Errors raised inside the try are rewrapped as an invalid-contents ActivityException
 * that keeps the original message.
 */
using System;
using System.Collections.Generic;

using BelveNex.Plugins.Runtime;
using BelveNex.Utilities.v10;

using System.IO;
using System.Linq;
using System.Text;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Binders.File;
using BelveNex.Plugins.File.Required;
using BelveNex.Plugins.File.Activities.File;
using StringBuilder = System.Text.StringBuilder;
using Regex = System.Text.RegularExpressions.Regex;
using AmlParam = BelveNex.Plugins.Runtime.AmlParam;
using R=BelveNex.Resources.Plugins.File.R;


namespace BelveNex.Plugins.File.Runtime.Activities.File
{
    [ActivityRuntime(Executes = typeof(DatasetToCSVActivity))]


    public class DatasetToCSVRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as DatasetToCSVBinder;
            string filePath = binder.RSource;
            string dsetNm = binder.RDataset;
            bool isRowHeader = binder.IsRowHeader;
            string delimiter = string.Empty;
            bool fileReUseChecked = binder.FileExist;

            // if filereuse option checked, don't do anything. If file exist and filereuse option not checked, then thows an
            // exception
            if (System.IO.File.Exists(filePath))
            {
                // When the file exists and reuse is checked, execution continues and WriteAllText
                // below replaces the file's contents.
                if(!fileReUseChecked)
                {
                    // Throw exception
                    Muffle(() => { throw new ActivityException(FileError.FileNameExist, R.FileExist_f, filePath); });
                }
            }
            try
            {
                ConvertDelimiter(binder.Delimiter, binder.CustomDelimiter, out delimiter);
                Log(R.ActivityRunningDatasetToCSV, dsetNm, filePath);
                Progress = 30;
                // Without this variable the whole export is skipped and only the progress is set.
                if (VariableExists(dsetNm))
                {
                    string headers = string.Empty;
                    try
                    {
                        // Any failure reading ColumnNames becomes an error naming the dataset. The
                        // outer catch then rewraps that error, keeping its message.
                        headers = Evaluate(string.Format("%{0}.ColumnNames%", dsetNm));
                    }
                    catch (Exception exp)
                    {
                        //ActivityException wraps it into a concrete message
                        throw new ActivityException(FileError.CSVToDataset_InvalidContents,$"{dsetNm} dataset does not exists.");
                    }
                    List<string> headerDatas = new List<string>();

                    // The pattern matches either a run of text inside quotes that is followed by a
                    // quote and then a comma or the end, or an unquoted run between commas. Quote
                    // characters are never part of a match. For Id,"Last, First",Age it yields
                    // three names: Id, then Last, First, then Age.
                    var headerDelim = "((?<=\")[^\"]*(?=\"(,|$)+)|(?<=,|^)[^,\"]*(?=,|$))";
                    var regex = new Regex(headerDelim);
                    var matches = regex.Matches(headers);
                    foreach (var curMatch in matches)
                    {
                        headerDatas.Add(curMatch.ToString());
                    }
                    var headerNames = headerDatas.ToArray();
                    var csvContentBuilder = new StringBuilder();
                    if (isRowHeader)
                    {
                        // A name holding the delimiter is quoted, as the values below are.
                        csvContentBuilder.AppendLine(string.Join(delimiter, headerNames.Select(name => name.Contains(delimiter) ? "\"" + name + "\"" : name)));
                    }

                    var cellValues = new List<string>();

                    var totalRowsValue = Evaluate(string.Format("%{0}.TotalRows%", dsetNm));
                    var totalColumnsValue = Evaluate(string.Format("%{0}.TotalColumns%", dsetNm));
                    // Convert.ToInt32 throws on non-numeric text, which the outer catch wraps. A
                    // row count of 0 leaves only the header line, or an empty file when there is
                    // no header.
                    int rowCount = Convert.ToInt32(totalRowsValue);
                    int columnsCount = Convert.ToInt32(totalColumnsValue);

                    // Rows are numbered from 1 to rowCount inclusive. CurrentRow is set without
                    // notifying runtime execution, and this happens before the column reads for
                    // that row.
                    for (int curRowCounter = 1; curRowCounter <= rowCount; curRowCounter++)
                    {
                        UpdateVariable(dsetNm + ".CurrentRow", curRowCounter, notifyRuntimeExecution: false);
                        cellValues.Clear();
                        foreach (string curHeader in headerNames)
                        {
                            string dataValue = string.Empty;
                            string headerName = string.Empty;
                            if (curHeader.Contains("\""))
                            {
                                headerName = curHeader.Replace("\"", string.Empty);
                            }
                            else
                            {
                                headerName = curHeader;
                            }
                            // The lookup reads an expression of the form %ds.[Name]%, for example
                            // %Sales.[Last, First]%.
                            headerName = "[" + headerName + "]";
                            dataValue = GetBelveNexVariableValue(string.Format("%{0}.{1}%", dsetNm, headerName));
                            if (!string.IsNullOrEmpty(dataValue))
                            {
                                // Only values that contain the delimiter are quoted, and the quotes
                                // inside them are doubled.
                                if (dataValue.Contains(delimiter))
                                {
                                    // With "," as the delimiter, 5" x 2, wide becomes "5"" x 2,
                                    // wide". An empty delimiter is contained in every string, so
                                    // with it every non-empty value is quoted.
                                    dataValue = "\"" + dataValue.Replace("\"", "\"\"") + "\"";
                                }
                            }                          
                            cellValues.Add(dataValue);
                        }
                        // Null or empty values are joined as empty cells, so each row keeps one
                        // field per header name.
                        csvContentBuilder.AppendLine(string.Join(delimiter, cellValues));
                    }
                    // TrimEnd removes the final line break and keeps trailing delimiters and
                    // whitespace of the last row.
                    System.IO.File.WriteAllText(filePath, csvContentBuilder.ToString().TrimEnd('\r', '\n'));
                }
                Progress = 90;     
            }
            catch (Exception exp)
            {
                //ActivityException wraps it into a concrete message
                throw new ActivityException(FileError.CSVToDataset_InvalidContents, exp.Message);
            }
        }

        /// <summary>
        /// Each of the four named choices gives fixed text, and anything else uses the custom
        /// delimiter unchanged, the same mapping the reading runtime uses.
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
    }
}
