using BelveNex.Plugins.File.Binders.PDFFile;

namespace BelveNex.Plugins.File.Activities.PDFAction
{
    public class ConvertActivity : Activity<ConvertBinder> { }
}

namespace BelveNex.Plugins.File.Binders.PDFFile
{
    public class ConvertBinder : ActivityBinder { }
}

namespace BelveNex.Plugins.File.Core
{
}
