/*
 * Cuts a file into consecutive pieces of at most SegmentSize bytes through an 80 KB buffer, checks
 * for an aborted task between reads, and returns the number of pieces written.
 */
using System.IO;
using BelveNex.Plugins.Runtime;

namespace BelveNex.Plugins.File.Runtime.Core
{
    /// <summary>
    /// Cuts a file into pieces of SegmentSize bytes named &lt;file&gt;.1, &lt;file&gt;.2, ... in the
    /// destination folder; the last piece holds what is left.
    /// </summary>
    public class FileSplitter
    {
        public long SegmentSize { get; set; }

        public int SplitFile(string file, string destFolder, ActivityRuntime runtime)
        {
            var buffer = new byte[81920];
            int pieces = 0;
            using (var input = System.IO.File.OpenRead(file))
            {
                // An empty file writes no piece and returns 0.
                while (input.Position < input.Length)
                {
                    pieces++;
                    string piece = Path.Combine(destFolder, Path.GetFileName(file) + "." + pieces);
                    using (var output = System.IO.File.Create(piece))
                    {
                        long left = SegmentSize;
                        int read;
                        // Each read takes at most what is left of the piece. With SegmentSize
                        // 100000 that is 81920 bytes, then 18080.
                        while (left > 0 && (read = input.Read(buffer, 0, (int)System.Math.Min(buffer.Length, left))) > 0)
                        {
                            if (runtime.IsTaskAborting)
                                throw new AmAbortException();
                            output.Write(buffer, 0, read);
                            left -= read;
                        }
                    }
                }
            }
            // Example: 250000 bytes with SegmentSize 100000 give 3 pieces, the last one holding
            // 50000 bytes.
            return pieces;
        }
    }
}
