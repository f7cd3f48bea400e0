/*
 * Gives each test its own temporary folder and runs task text there through a TaskHost loaded with
 * the file plugin's runtime assembly. Run keeps the output and the host's ActionContext from its
 * latest call, and Variable, Dataset and Column read from those. Dispose deletes the folder, first
 * clearing the flags set by Lock and resetting file attributes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BelveNex.Host;
using BelveNex.Plugins.Runtime;

namespace BelveNex.Plugins.File.Tests
{
    /// <summary>A throw-away folder and a host that runs task text in it, as the example host does.</summary>
    public class TaskRun : IDisposable
    {
        /// <summary>
        /// Shared by every TaskRun because the current directory belongs to the whole process; runs
        /// from tests executing in parallel are serialized on it.
        /// </summary>
        private static readonly object CurrentDirectoryLock = new object();
        private readonly System.Collections.Generic.List<string> locked = new System.Collections.Generic.List<string>();

        public TaskRun()
        {
            // The GUID in N format makes the folder name unique for each instance.
            Root = Path.Combine(Path.GetTempPath(), "bnx-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
        }

        public string Root { get; }
        public string Output { get; private set; }
        public ActionContext Action { get; private set; }

        public string PathOf(string relative)
        {
            return Path.Combine(Root, relative);
        }

        public string Write(string relative, string text)
        {
            string path = PathOf(relative);
            // Creates any missing parent folders, so nested paths such as in/one.txt work.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        /// <summary>Runs the task text ({0} stands for the root folder); true when no step stopped it.</summary>
        public bool Run(string task)
        {
            lock (CurrentDirectoryLock)
            {
                string before = Environment.CurrentDirectory;
                var output = new StringWriter();
                // A new host on every call, so variables and datasets do not carry over from one
                // Run to the next.
                var host = new TaskHost(Assembly.Load("BelveNex.Plugins.File.Runtime"), output);
                Action = host.Action;
                try
                {
                    // Lines are split on '\n' only. The finally block restores the working
                    // directory and keeps the output even when a step throws.
                    return host.Run(host.Parse(task.Replace("{0}", Root).Split('\n')));
                }
                finally
                {
                    Environment.CurrentDirectory = before;
                    Output = output.ToString();
                }
            }
        }

        public object Variable(string name)
        {
            return Action.Variables[name];
        }

        public DataSet Dataset(string name)
        {
            return Action.Datasets[name];
        }

        public object[] Column(string dataset, string column)
        {
            DataSet ds = Dataset(dataset);
            // An unknown column gives an index of -1, and reading the rows then throws.
            int index = ds.ColumnNames.IndexOf(column);
            return ds.Rows.Select(r => r[index]).ToArray();
        }

        /// <summary>Makes a file immutable (chattr +i), so that even root is denied writing, renaming or deleting it.</summary>
        public void Lock(string relative)
        {
            // The path is recorded before chattr runs, so Dispose tries to unlock it even if the
            // command fails.
            locked.Add(PathOf(relative));
            Chattr("+i", PathOf(relative));
        }

        private static void Chattr(string flag, string path)
        {
            // Runs chattr without a shell and waits for it; a non-zero exit code raises an
            // exception.
            using (var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("chattr", flag + " \"" + path + "\"") { UseShellExecute = false }))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("chattr " + flag + " failed on " + path);
            }
        }

        public void Dispose()
        {
            // Flags are cleared and attributes such as read-only reset before the recursive
            // delete. An IOException during cleanup is swallowed, which leaves the folder behind.
            try
            {
                foreach (string file in locked)
                    Chattr("-i", file);
                foreach (string file in Directory.GetFiles(Root, "*", SearchOption.AllDirectories))
                    System.IO.File.SetAttributes(file, FileAttributes.Normal);
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
