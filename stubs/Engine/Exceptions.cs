// Stand-in for the host engine's SDK: the errors a step raises and the engine reports.
using System;

namespace BelveNex.Plugins
{
    public class BelveNexException : Exception
    {
        public BelveNexException(string message) : base(message)
        {
        }
    }

    /// <summary>A step's error: the plug-in's error code and its message.</summary>
    public class ActivityException : BelveNexException
    {
        public ActivityException(IConvertible code, string messageOrFormat, params object[] args)
            : base(args != null && args.Length > 0 ? string.Format(messageOrFormat, args) : messageOrFormat)
        {
            Code = Convert.ToInt32(code);
        }

        public int Code { get; }
    }

    public class MissingRequiredParameterException : BelveNexException
    {
        public MissingRequiredParameterException(string parameterName)
            : base(string.Format("Required parameter {0} is missing", parameterName))
        {
        }
    }
}

namespace BelveNex.Plugins.Runtime
{
    /// <summary>The task is being aborted; steps let it pass unchanged.</summary>
    public class AmAbortException : Exception
    {
        public AmAbortException() : base("The task was aborted")
        {
        }
    }

    public class MissingFileException : BelveNexException
    {
        public MissingFileException(string path) : base(string.Format("File {0} does not exist", path))
        {
        }
    }
}
