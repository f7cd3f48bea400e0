/*
 * Registers the runtime for ConvertActivity; because it derives from ActivityRuntime directly
 * rather than PDFRuntime, it neither opens nor closes PDF sessions.
 */
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Activities.PDFAction;
using BelveNex.Plugins.File.Binders.PDFFile;
using BelveNex.Plugins.File.Core;
using BelveNex.Plugins.File.Runtime.Properties;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.File;

namespace BelveNex.Plugins.File.Runtime.Activities.PDFFile
{
    [ActivityRuntime(Executes = typeof(ConvertActivity))]
    public class ConvertRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
           
        }
    }
}
