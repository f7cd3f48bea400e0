// Stand-in for the host engine's SDK: how a plug-in names its steps, their runtimes and binders.
using System;

namespace BelveNex.Plugins
{
    /// <summary>Marks the runtime entry class of a plug-in and names its design-time class.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        public Type DefinedBy { get; set; }
    }

    /// <summary>Base of a step's design-time class; TBinder holds the step's properties.</summary>
    public abstract class Activity<TBinder> where TBinder : ActivityBinder, new()
    {
    }

    /// <summary>Base of a step's binder, whose properties the engine fills from the step.</summary>
    public abstract class ActivityBinder
    {
    }
}

namespace BelveNex.Plugins.Runtime
{
    /// <summary>Names the design-time activity that a runtime class executes.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityRuntimeAttribute : Attribute
    {
        public Type Executes { get; set; }
    }

    /// <summary>Base of a plug-in's runtime entry class.</summary>
    public class AmRuntime
    {
    }
}
