// Stand-in for the host engine's SDK (BelveNex.Plugins.Runtime): what the engine hands a step.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BelveNex.Plugins.Runtime
{
    /// <summary>The step's parameters as written in the task, by name (any case).</summary>
    public class AmlParam
    {
        private readonly Dictionary<string, string> values;

        public AmlParam(IDictionary<string, string> values)
        {
            this.values = new Dictionary<string, string>(values, StringComparer.OrdinalIgnoreCase);
        }

        public bool Has(string name)
        {
            return values.ContainsKey(name);
        }

        public int GetInt(string name, int defaultValue)
        {
            string text;
            int value;
            return values.TryGetValue(name, out text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)
                ? value
                : defaultValue;
        }
    }

    public class ExecuteArgs
    {
        public ExecuteArgs(object binder, AmlParam parameters, string sessionName)
        {
            Binder = binder;
            Parameters = parameters;
            SessionName = sessionName;
        }

        public object Binder { get; }
        public AmlParam Parameters { get; }
        public string SessionName { get; }
    }

    public class EvaluateArgs
    {
        public EvaluateArgs(object binder, AmlParam parameters)
        {
            Binder = binder;
            Parameters = parameters;
        }

        public object Binder { get; }
        public AmlParam Parameters { get; }
    }

    public class LoopArgs
    {
        public LoopArgs(object binder)
        {
            Binder = binder;
        }

        public object Binder { get; }
        public object LoopParameter { get; set; }
    }

    public class LoopState
    {
        public LoopState(object binder, object loopParameter)
        {
            Binder = binder;
            LoopParameter = loopParameter;
        }

        public object Binder { get; }
        public object LoopParameter { get; }
    }
}
