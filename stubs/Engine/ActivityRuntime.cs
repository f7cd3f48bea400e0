// Stand-in for the host engine's SDK (BelveNex.Plugins.Runtime): the base of every step runtime,
// with the task-wide store of variables, datasets and sessions that the engine keeps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;

namespace BelveNex.Plugins.Runtime
{
    /// <summary>One run of a task: what every step of it shares.</summary>
    public class ActionContext
    {
        public IDictionary<string, object> Sessions { get; } = new Dictionary<string, object>();
        public IDictionary<string, object> Variables { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public IDictionary<string, DataSet> Datasets { get; } = new Dictionary<string, DataSet>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Names of the variables and datasets set since the host last cleared it.</summary>
        public List<string> Changed { get; } = new List<string>();
        public volatile bool IsAborting;
        public event Action<string> Logged;

        internal void Write(string text)
        {
            Logged?.Invoke(text);
        }
    }

    /// <summary>Percent done, 0 to 100; steps add ints and decimals to it.</summary>
    public struct ProgressValue
    {
        private readonly int value;

        private ProgressValue(int value)
        {
            this.value = Math.Max(0, Math.Min(100, value));
        }

        public static implicit operator ProgressValue(int value) { return new ProgressValue(value); }
        public static implicit operator ProgressValue(decimal value) { return new ProgressValue((int)value); }
        public static implicit operator int(ProgressValue progress) { return progress.value; }
        public static ProgressValue operator ++(ProgressValue progress) { return new ProgressValue(progress.value + 1); }
        public override string ToString() { return value.ToString(CultureInfo.InvariantCulture); }
    }

    public abstract class ActivityRuntime
    {
        private static readonly Regex Reference =
            new Regex(@"%([A-Za-z_][A-Za-z0-9_]*)(?:\.(\[[^\]%]*\]|[A-Za-z0-9_]+))?%");

        public ActionContext Action { get; set; } = new ActionContext();

        /// <summary>The step's error setting: when true, Muffle logs an error and returns.</summary>
        public bool ContinueOnError { get; set; }

        public ProgressValue Progress { get; set; }

        public bool IsTaskAborting
        {
            get { return Action.IsAborting; }
        }

        /// <summary>Called by the host to run the step once.</summary>
        public void Execute(ExecuteArgs args)
        {
            ExecuteStep(args);
        }

        protected abstract void ExecuteStep(ExecuteArgs args);

        public void PumpMessages()
        {
            // A console host has no message queue; give other threads their turn.
            Thread.Yield();
        }

        public void Log(string format, params object[] args)
        {
            Action.Write(args != null && args.Length > 0 ? string.Format(format, args) : format ?? string.Empty);
        }

        public void Muffle(System.Action action)
        {
            try
            {
                action();
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex) when (ContinueOnError)
            {
                Log(ex.Message);
            }
        }

        public void CreateDataset(string name, DataSet dataset)
        {
            lock (Action)
            {
                if (dataset == null)
                    Action.Datasets.Remove(name);
                else
                    Action.Datasets[name] = dataset;
                Action.Changed.Add(name);
            }
        }

        public void UpdateVariable(string name, object value, bool notifyRuntimeExecution = true)
        {
            lock (Action)
            {
                int dot = name.LastIndexOf('.');
                DataSet dataset;
                if (dot > 0 && name.Substring(dot + 1).Equals("CurrentRow", StringComparison.OrdinalIgnoreCase)
                    && Action.Datasets.TryGetValue(name.Substring(0, dot), out dataset))
                    dataset.CurrentRow = Convert.ToInt32(value);
                else
                    Action.Variables[name] = value;
                if (notifyRuntimeExecution)
                    Action.Changed.Add(name);
            }
        }

        public bool VariableExists(string name)
        {
            lock (Action)
                return Action.Variables.ContainsKey(name) || Action.Datasets.ContainsKey(name);
        }

        /// <summary>Expands every %name% and %dataset.member% in the text; an unknown name throws.</summary>
        public string Evaluate(string expression)
        {
            return Reference.Replace(expression, match =>
            {
                string value;
                if (!TryResolve(match, out value))
                    throw new BelveNexException(string.Format("Unknown variable or dataset {0}", match.Value));
                return value;
            });
        }

        /// <summary>The text of one %name% or %dataset.member% reference, or null when it is unknown.</summary>
        public string GetBelveNexVariableValue(string expression)
        {
            Match match = Reference.Match(expression);
            string value;
            return match.Success && TryResolve(match, out value) ? value : null;
        }

        private bool TryResolve(Match match, out string value)
        {
            lock (Action)
            {
                string name = match.Groups[1].Value;
                value = null;
                object variable;
                if (!match.Groups[2].Success)
                {
                    if (!Action.Variables.TryGetValue(name, out variable))
                        return false;
                    value = Convert.ToString(variable, CultureInfo.CurrentCulture);
                    return true;
                }
                DataSet dataset;
                if (!Action.Datasets.TryGetValue(name, out dataset))
                    return false;
                value = dataset.GetMember(match.Groups[2].Value.Trim('[', ']'));
                return value != null;
            }
        }
    }
}
