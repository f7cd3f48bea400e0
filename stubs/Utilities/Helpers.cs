// Stand-in for the engine's helper library (BelveNex.Utilities.v10): file checksums and CSV records.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BelveNex.Utilities.v10
{
    /// <summary>Describes an item of the file system; the plug-in only names it.</summary>
    public class FileSystemConstruct
    {
    }

    public class CSVReader
    {
        /// <summary>The records of a delimited file; quoted fields may hold delimiters, "" and line breaks.</summary>
        public IEnumerable<IList<string>> FromFile(string path, char delimiter)
        {
            using (var reader = new StreamReader(path, true))
            {
                var record = new List<string>();
                var field = new StringBuilder();
                bool quoted = false, any = false;
                int c;
                while ((c = reader.Read()) != -1)
                {
                    any = true;
                    if (quoted)
                    {
                        if (c == '"' && reader.Peek() == '"')
                            field.Append((char)reader.Read());
                        else if (c == '"')
                            quoted = false;
                        else
                            field.Append((char)c);
                    }
                    else if (c == '"')
                        quoted = true;
                    else if (c == delimiter)
                    {
                        record.Add(field.ToString());
                        field.Clear();
                    }
                    else if (c == '\r' || c == '\n')
                    {
                        if (c == '\r' && reader.Peek() == '\n')
                            reader.Read();
                        record.Add(field.ToString());
                        field.Clear();
                        yield return record;
                        record = new List<string>();
                        any = false;
                    }
                    else
                        field.Append((char)c);
                }
                if (any)
                {
                    record.Add(field.ToString());
                    yield return record;
                }
            }
        }
    }
}

namespace BelveNex.Utilities.v10.Checksum
{
    public enum ChecksumTypes
    {
        MD5,
        SHA1,
        SHA256,
        SHA384,
        SHA512
    }

    public static class FileChecksum
    {
        /// <summary>The hash of the whole file, as lower-case hex.</summary>
        public static string GetFileChecksum(string path, ChecksumTypes type)
        {
            using (HashAlgorithm hash = HashAlgorithm.Create(type.ToString()))
            using (Stream stream = File.OpenRead(path))
                return BitConverter.ToString(hash.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
        }
    }
}
