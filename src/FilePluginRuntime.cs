/*
 * Plugin runtime entry class tied to FilePlugin, with all behaviour inherited from AmRuntime.
 */
using System;
using System.Runtime.InteropServices;
using BelveNex.Plugins;
using BelveNex.Plugins.File;
using BelveNex.Plugins.File.Runtime.Activities.PDFFile;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.File;

namespace BelveNex.Plugins.File.Runtime
{
    /// <summary>
    /// The fixed Guid keeps the COM identity stable, and AutoDual exposes a class interface for
    /// both early and late binding.
    /// </summary>
    [Guid("D47F58ED-CEA3-461B-BB5F-901F4B8EC2D8")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Plugin(DefinedBy = typeof(FilePlugin))]
    public class FilePluginRuntime : AmRuntime
    {
    }
}
