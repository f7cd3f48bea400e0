// Stand-in for the host engine's SDK: the table a step publishes as a dataset variable.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BelveNex.Plugins
{
    public class DataSet
    {
        public DataSet(params string[] columnNames)
        {
            ColumnNames = new List<string>(columnNames ?? new string[0]);
        }

        public List<string> ColumnNames { get; }

        /// <summary>Rows may be shorter or longer than the column list.</summary>
        public List<object[]> Rows { get; } = new List<object[]>();

        /// <summary>The row that %ds.Column% reads, numbered from 1.</summary>
        public int CurrentRow { get; set; } = 1;

        public object[] CreateRow(params object[] values)
        {
            var row = new object[values.Length];
            Array.Copy(values, row, values.Length);
            return row;
        }

        public void AddRow(params object[] values)
        {
            Rows.Add(CreateRow(values));
        }

        /// <summary>TotalRows, TotalColumns, ColumnNames, CurrentRow, or a column's cell in the current row.</summary>
        public string GetMember(string member)
        {
            switch (member.ToLowerInvariant())
            {
                case "totalrows":
                    return Rows.Count.ToString(CultureInfo.InvariantCulture);
                case "totalcolumns":
                    return ColumnNames.Count.ToString(CultureInfo.InvariantCulture);
                case "currentrow":
                    return CurrentRow.ToString(CultureInfo.InvariantCulture);
                case "columnnames":
                    return string.Join(",", ColumnNames.Select(Quote));
            }
            int column = ColumnNames.FindIndex(c => c.Equals(member, StringComparison.OrdinalIgnoreCase));
            if (column < 0)
                return null;
            if (CurrentRow < 1 || CurrentRow > Rows.Count)
                return string.Empty;
            object[] row = Rows[CurrentRow - 1];
            return column < row.Length ? Convert.ToString(row[column], CultureInfo.CurrentCulture) : string.Empty;
        }

        private static string Quote(string name)
        {
            return name.IndexOfAny(new[] { ',', '"', '\n', '\r' }) < 0 ? name : "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}

namespace BelveNex.Plugins.Types
{
    public class DataSet : BelveNex.Plugins.DataSet
    {
        public DataSet(params string[] columnNames) : base(columnNames)
        {
        }
    }

    /// <summary>Checksums reached as Checksum.X from steps that import only BelveNex.Utilities.v10.</summary>
    public static class Checksum
    {
        /// <summary>Takes any enum whose member is named like an algorithm of the helper library.</summary>
        public struct ChecksumTypes
        {
            private readonly Utilities.v10.Checksum.ChecksumTypes type;

            private ChecksumTypes(Utilities.v10.Checksum.ChecksumTypes type)
            {
                this.type = type;
            }

            public static implicit operator ChecksumTypes(Enum algorithm)
            {
                return new ChecksumTypes((Utilities.v10.Checksum.ChecksumTypes)Enum.Parse(
                    typeof(Utilities.v10.Checksum.ChecksumTypes), algorithm.ToString(), true));
            }

            public static implicit operator Utilities.v10.Checksum.ChecksumTypes(ChecksumTypes algorithm)
            {
                return algorithm.type;
            }

            public override string ToString()
            {
                return type.ToString();
            }
        }

        public static class FileChecksum
        {
            public static string GetFileChecksum(string path, ChecksumTypes type)
            {
                return Utilities.v10.Checksum.FileChecksum.GetFileChecksum(path, type);
            }
        }
    }
}
