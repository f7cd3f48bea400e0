namespace BelveNex.Plugins.File
{
    /// <summary>The plug-in's design-time class, named by FilePluginRuntime's [Plugin] attribute.</summary>
    public class FilePlugin
    {
    }
}

namespace BelveNex.Plugins.File.Constructs
{
    using System;

    /// <summary>One file or folder a step works on, and how it went.</summary>
    public class FileConstruct
    {
        public string Source { get; set; }
        public string Destination { get; set; }
        public bool IsDirectory { get; set; }
        public int Result { get; set; }
        public string Error { get; set; }
        public DateTime ModifiedDate { get; set; }
        public long Size { get; set; }
    }
}
