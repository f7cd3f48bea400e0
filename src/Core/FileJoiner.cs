using System.Collections;
using System.IO;
using BelveNex.Plugins.Runtime;

namespace BelveNex.Plugins.File.Runtime.Core
{
    /// <summary>
    /// Joins the pieces that share the chosen piece's base name and carry a numeric extension, in
    /// the order of their numbers, into one file.
    /// </summary>
    public class FileJoiner
    {
        public void JoinFile(string firstPiece, string outputPath, ActivityRuntime runtime)
        {
            string folder = Path.GetDirectoryName(firstPiece);
            string baseName = Path.GetFileNameWithoutExtension(firstPiece);
            var pieces = new ArrayList();
            foreach (string file in Directory.GetFiles(folder, baseName + ".*"))
            {
                if (Activities.File.JoinFileRuntime.IsWholeNumber(Path.GetExtension(file).TrimStart('.')))
                    pieces.Add(file);
            }
            pieces.Sort(new FileListComparer());

            using (var output = System.IO.File.Create(outputPath))
            {
                foreach (string piece in pieces)
                {
                    if (runtime.IsTaskAborting)
                        throw new AmAbortException();
                    using (var input = System.IO.File.OpenRead(piece))
                        input.CopyTo(output);
                }
            }
        }
    }
}
