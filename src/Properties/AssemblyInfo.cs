using System.Runtime.InteropServices;

[assembly: ComVisible(false)]

namespace BelveNex.Plugins.File.Runtime.Properties
{
    // The PDF steps import this namespace; the plug-in keeps no resources in it.
}
