/*
 * Loads a plug-in's activity types and runtime types, reads a task file into a tree of steps, and
 * runs those steps. The constructor fills two maps: runtimes, keyed by the activity each one
 * executes, and activities, keyed by short and namespace-qualified names. Parse uses both maps to
 * decide which steps open a body that [End] closes, so the constructor must run first. Run creates
 * a fresh runtime for each step, fills its binder from the step's properties by reflection,
 * executes it, and recurses into the bodies of conditions and loops. Every runtime shares the one
 * ActionContext, whose Changed list ReportChanges prints and clears.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BelveNex.Plugins;
using BelveNex.Plugins.Runtime;

namespace BelveNex.Host
{
    /// <summary>One step of a task file: its name, its Name=Value properties and, for a condition or loop, its body.</summary>
    public class TaskStep
    {
        /// <summary>
        /// The bracket text, trimmed. Run looks it up case-insensitively in activities.
        /// </summary>
        public string Name;
        /// <summary>
        /// A list rather than a dictionary, so Fill sees properties in file order, duplicates
        /// included; for a repeated key the later value wins.
        /// </summary>
        public List<KeyValuePair<string, string>> Properties = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Filled only for steps whose runtime is conditional or looping; every other step keeps it
        /// empty.
        /// </summary>
        public List<TaskStep> Body = new List<TaskStep>();
    }

    /// <summary>
    /// Does the engine's part: finds each step's runtime and binder in the plug-in, fills the binder,
    /// runs the steps in order with one set of variables, datasets and sessions, and reports.
    /// </summary>
    public class TaskHost
    {
        /// <summary>
        /// Holds each activity under "NamespaceTail.Name" and under the bare Name. A bare name
        /// shared by two activities maps to null, which Parse and Run both treat as unknown.
        /// </summary>
        private readonly Dictionary<string, Type> activities = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Activity type to runtime type. If two runtimes name the same activity, the one GetTypes
        /// returns last wins.
        /// </summary>
        private readonly Dictionary<Type, Type> runtimes = new Dictionary<Type, Type>();
        private readonly TextWriter output;

        /// <summary>
        /// The single context that every runtime of every step receives; Program also sets
        /// IsAborting on it.
        /// </summary>
        public ActionContext Action { get; } = new ActionContext();

        public TaskHost(Assembly plugin, TextWriter output)
        {
            this.output = output;
            // The type carrying PluginAttribute names, through DefinedBy, the assembly that
            // defines the activities; First throws if no type has the attribute.
            Type entry = plugin.GetTypes().First(t => t.GetCustomAttribute<PluginAttribute>() != null);
            Assembly design = entry.GetCustomAttribute<PluginAttribute>().DefinedBy.Assembly;
            foreach (Type runtime in plugin.GetTypes())
            {
                var attribute = runtime.GetCustomAttribute<ActivityRuntimeAttribute>();
                if (attribute != null)
                    runtimes[attribute.Executes] = runtime;
            }
            // Only activities that derive from Activity<T> (so they have a binder) and have a
            // runtime are registered.
            foreach (Type activity in design.GetTypes().Where(t => BinderType(t) != null && runtimes.ContainsKey(t)))
            {
                // Drops the "Activity" suffix by length. Example: ZipActivity in namespace
                // A.B.Compression gives "Zip" and "Compression.Zip".
                string name = activity.Name.Substring(0, activity.Name.Length - "Activity".Length);
                string qualified = activity.Namespace.Substring(activity.Namespace.LastIndexOf('.') + 1) + "." + name;
                activities[qualified] = activity;
                // On the second activity with this bare name the entry becomes null and stays
                // null. Such steps must then use the qualified key, which stays unique.
                activities[name] = activities.ContainsKey(name) ? null : activity;
            }
            // Log text from every runtime is written indented under the current step.
            Action.Logged += text => output.WriteLine("  log: " + text);
        }

        /// <summary>
        /// Reads a task file: a step is [Name] followed by its Name=Value lines; the steps after a
        /// condition or loop, up to its [End], are its body.
        /// </summary>
        public List<TaskStep> Parse(IEnumerable<string> lines)
        {
            // A placeholder step whose Body collects the top-level steps; only that Body is
            // returned.
            var root = new TaskStep();
            // The top of the stack is the step whose Body receives each new step; [End] pops it.
            var open = new Stack<TaskStep>();
            open.Push(root);
            // The step that Name=Value lines belong to. It is null before the first step and right
            // after [End], so a property there is rejected.
            TaskStep current = null;
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                // Blank lines and lines starting with # are skipped.
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (name.Equals("End", StringComparison.OrdinalIgnoreCase))
                    {
                        open.Pop();
                        current = null;
                        continue;
                    }
                    current = new TaskStep { Name = name };
                    open.Peek().Body.Add(current);
                    Type activity;
                    // Only a known, unambiguous activity with a conditional or looping runtime
                    // opens a body. An unknown name is still added as a step and fails later, when
                    // Run reaches it.
                    if (activities.TryGetValue(name, out activity) && activity != null
                        && (typeof(ConditionalActivityRuntime).IsAssignableFrom(runtimes[activity])
                            || typeof(LoopingActivityRuntime).IsAssignableFrom(runtimes[activity])))
                        open.Push(current);
                    continue;
                }
                // The split is at the first '='. "Path=a=b" gives key "Path" and value "a=b". A
                // line without '=' or starting with '=' (equals < 1) is a format error.
                int equals = line.IndexOf('=');
                if (current == null || equals < 1)
                    throw new FormatException("Not a step or a Name=Value property: " + line);
                current.Properties.Add(new KeyValuePair<string, string>(line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim()));
            }
            return root.Body;
        }

        /// <summary>Runs the steps in order; false when a step failed and was not set to continue on error.</summary>
        public bool Run(IEnumerable<TaskStep> steps)
        {
            // Stops at the first step that returns false, so later steps do not run.
            foreach (TaskStep step in steps)
            {
                if (!Run(step))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Prints the step header, runs one step, and returns whether the task may go on. An
        /// unknown or ambiguous name fails before any runtime exists, so ContinueOnError cannot
        /// apply to it.
        /// </summary>
        private bool Run(TaskStep step)
        {
            output.WriteLine("[" + step.Name + "]");
            Type activity;
            if (!activities.TryGetValue(step.Name, out activity) || activity == null)
            {
                output.WriteLine("  error: no single step is named " + step.Name);
                return false;
            }
            // A new runtime each time the step runs, so the body steps of a loop get fresh
            // runtimes on every iteration.
            var runtime = (ActivityRuntime)Activator.CreateInstance(runtimes[activity]);
            runtime.Action = Action;
            bool ok = true;
            try
            {
                var binder = Activator.CreateInstance(BinderType(activity));
                // Case-insensitive; it receives the raw text of every property and is handed to
                // the runtime as AmlParam.
                var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string sessionName = null;
                foreach (var property in step.Properties)
                {
                    parameters[property.Key] = property.Value;
                    // bool.Parse accepts only true or false, in any case; anything else throws
                    // into the catch below.
                    if (property.Key.Equals("ContinueOnError", StringComparison.OrdinalIgnoreCase))
                        runtime.ContinueOnError = bool.Parse(property.Value);
                    else if (property.Key.Equals("SessionName", StringComparison.OrdinalIgnoreCase))
                        sessionName = property.Value;
                    // Every property goes to Fill, ContinueOnError and SessionName included, so a
                    // binder property with that name is set as well.
                    Fill(binder, property.Key, property.Value, runtime);
                }
                var loop = runtime as LoopingActivityRuntime;
                if (loop != null)
                {
                    int iteration = 0;
                    // The runtime calls this once per iteration. A failing body throws
                    // AmAbortException, which ends the loop, and the catch then returns false
                    // whatever ContinueOnError says.
                    loop.IterationBody = () =>
                    {
                        // Iterations are numbered from 1. Changes are reported before the body
                        // runs, so each iteration's loop values are shown.
                        output.WriteLine("  iteration " + ++iteration + ":");
                        ReportChanges();
                        if (!Run(step.Body))
                            throw new AmAbortException();
                    };
                }
                // The binder is fully filled by now; sessionName stays null when the step has no
                // SessionName line.
                runtime.Execute(new ExecuteArgs(binder, new AmlParam(parameters), sessionName));
                var condition = runtime as ConditionalActivityRuntime;
                if (condition != null)
                {
                    // When the condition is true, the body's result becomes this step's result.
                    // When it is false the body is skipped and the step succeeds.
                    output.WriteLine("  condition: " + condition.ConditionResult.ToString().ToLowerInvariant());
                    ReportChanges();
                    if (condition.ConditionResult)
                        return Run(step.Body);
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown through reflection arrive wrapped; the inner one carries the
                // real message.
                if (ex is TargetInvocationException)
                    ex = ex.InnerException;
                var activityError = ex as ActivityException;
                // An ActivityException adds its Code after the word error.
                output.WriteLine("  error" + (activityError != null ? " " + activityError.Code : string.Empty) + ": " + ex.Message);
                // ContinueOnError lets the task go on after an error, but never after an abort.
                ok = runtime.ContinueOnError && !(ex is AmAbortException);
            }
            ReportChanges();
            return ok;
        }

        /// <summary>
        /// Walks up the base classes to the first Activity&lt;T&gt; and returns T, the binder type;
        /// null for any other type.
        /// </summary>
        private static Type BinderType(Type activity)
        {
            for (Type type = activity.BaseType; type != null; type = type.BaseType)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Activity<>))
                    return type.GetGenericArguments()[0];
            }
            return null;
        }

        /// <summary>
        /// Sets the binder property (a dotted name reaches a nested one, a number an item of a list) to the text as written, and
        /// its R-prefixed twin to the text after Evaluate. A property the binder lacks is only a
        /// parameter of the step.
        /// </summary>
        private static void Fill(object binder, string name, string text, ActivityRuntime runtime)
        {
            // The name "Items.2.Text" goes from the binder to its Items list. If that list holds
            // fewer than 3 items it gains new items of its element type, and Text is then set on
            // item 2. A missing property along the way leaves target null, and the name is then
            // only a parameter.
            string[] path = name.Split('.');
            object target = binder;
            for (int i = 0; i < path.Length - 1 && target != null; i++)
            {
                var list = target as System.Collections.IList;
                int index;
                if (list != null && int.TryParse(path[i], out index))
                {
                    while (list.Count <= index)
                        list.Add(Activator.CreateInstance(list.GetType().GetGenericArguments()[0]));
                    target = list[index];
                }
                else
                    target = target.GetType().GetProperty(path[i])?.GetValue(target);
            }
            if (target == null)
                return;
            // Both properties may exist. The plain one gets the text as written, the R-prefixed
            // one gets the runtime's Evaluate of it, and each is converted to its own type.
            string last = path[path.Length - 1];
            PropertyInfo plain = target.GetType().GetProperty(last);
            PropertyInfo resolved = target.GetType().GetProperty("R" + last);
            if (plain != null)
                plain.SetValue(target, Parse(plain.PropertyType, text));
            if (resolved != null)
                resolved.SetValue(target, Parse(resolved.PropertyType, runtime.Evaluate(text)));
        }

        /// <summary>
        /// Enums parse case-insensitively. Other types use the invariant culture, so "1.5" is a
        /// double in every locale. A failed conversion throws into Run's catch.
        /// </summary>
        private static object Parse(Type type, string text)
        {
            if (type == typeof(string))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Prints each dataset or variable named in Changed since the last report. It holds the
        /// lock on Action while reading and clearing the list.
        /// </summary>
        private void ReportChanges()
        {
            lock (Action)
            {
                // A name changed several times is reported once. A dataset of that name wins over
                // a variable of the same name.
                foreach (string name in Action.Changed.Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    DataSet dataset;
                    object value;
                    if (Action.Datasets.TryGetValue(name, out dataset))
                    {
                        output.WriteLine("  dataset " + name + " (" + dataset.Rows.Count + " rows): " + string.Join(" | ", dataset.ColumnNames));
                        foreach (object[] row in dataset.Rows)
                            output.WriteLine("    " + string.Join(" | ", row.Select(cell => Convert.ToString(cell, CultureInfo.CurrentCulture))));
                    }
                    else if (Action.Variables.TryGetValue(name, out value))
                        output.WriteLine("  variable " + name + " = " + Convert.ToString(value, CultureInfo.CurrentCulture));
                }
                // Cleared so the next report shows only what changed after this one.
                Action.Changed.Clear();
            }
        }
    }
}
