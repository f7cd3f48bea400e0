/*
 * Loads the file plug-in assembly, reads the task file named by the only argument into steps, and
 * runs them through TaskHost with progress written to the console.
 */
using System;
using System.IO;
using System.Reflection;

namespace BelveNex.Host
{
    public static class Program
    {
        /// <summary>Runs a task file: BelveNex.Host.exe task.txt. Exits with 1 when a step stopped the task.</summary>
        public static int Main(string[] args)
        {
            // Exit codes: 2 for wrong usage, 1 when Run reports a stopped task, 0 when every step
            // went through.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: BelveNex.Host.exe <task file>");
                return 2;
            }
            Assembly plugin = Assembly.Load("BelveNex.Plugins.File.Runtime");
            var host = new TaskHost(plugin, Console.Out);
            // Cancelling the event keeps the process alive after Ctrl+C. Setting IsAborting on the
            // shared context lets the running step notice it and stop by itself.
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                host.Action.IsAborting = true;
            };
            return host.Run(host.Parse(File.ReadAllLines(args[0]))) ? 0 : 1;
        }
    }
}
