using System.Collections.Generic;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Binders.Compression;
using BelveNex.Plugins.File.Binders.File;

namespace BelveNex.Plugins.File.Actions
{
    public enum ArchiveType
    {
        Zip
    }
}

namespace BelveNex.Plugins.File.Activities.Compression
{
    public class CompressActivity : Activity<CompressBinder> { }
    public class DecompressActivity : Activity<DecompressBinder> { }
    public class VerifyActivity : Activity<VerifyBinder> { }
}

namespace BelveNex.Plugins.File.Binders.Compression
{
    public class CompressBinder : FilterBinder
    {
        public ArchiveType Type { get; set; }
        public string RSource { get; set; }
        public string RArchiveFile { get; set; }
        /// <summary>The level as shown to the user, from TypeConfig.minlvl to maxlvl.</summary>
        public string Compressionlvl { get; set; }
        public bool bpassword { get; set; }
        public string Password { get; set; }
        public bool Append { get; set; }
        public bool OverwriteIfExist { get; set; }
        public bool PreserveFolderStructure { get; set; }
        public bool ResetArchiveFlag { get; set; }
    }

    public class DecompressBinder : ActivityBinder
    {
        public ArchiveType Type { get; set; }
        public string RArchiveFile { get; set; }
        public string RDestination { get; set; }
        public string Password { get; set; }
        public string ExcludeMask { get; set; }
        public bool ExcludeRegularExpression { get; set; }
        public bool OverwriteIfExist { get; set; }
        public bool PreserveFolderStructure { get; set; }
    }

    public class VerifyBinder : ActivityBinder
    {
        public ArchiveType Type { get; set; }
        public string RArchiveFile { get; set; }
        public string Password { get; set; }
        public string ResultVariable { get; set; }
        public string RResultVariable { get; set; }
        public string ResultDataset { get; set; }
        public string RResultDataset { get; set; }

        /// <summary>True when the result goes somewhere: a variable or a dataset is named.</summary>
        public bool IsRequiredParameterFilled
        {
            get { return !string.IsNullOrWhiteSpace(ResultVariable) || !string.IsNullOrWhiteSpace(ResultDataset); }
        }
    }
}

namespace BelveNex.Plugins.File.Constructs
{
    /// <summary>The extension an archive format gets when the archive name has none.</summary>
    public class FormatAttribute
    {
        public string formatAttrib { get; set; }
    }

    public class FormatInfo
    {
        public Dictionary<ArchiveType, FormatAttribute> dic { get; } = new Dictionary<ArchiveType, FormatAttribute>
        {
            { ArchiveType.Zip, new FormatAttribute { formatAttrib = "zip" } }
        };
    }

    /// <summary>One compress, decompress or verify job for the archive client.</summary>
    public class TypeConfig
    {
        public TypeConfig(ArchiveType type)
        {
            Type = type;
        }

        public ArchiveType Type { get; }

        /// <summary>The level range shown to the user; its ends stand for the library's default and maximum.</summary>
        public int minlvl { get { return 0; } }
        public int maxlvl { get { return 9; } }
        public int actualmin { get { return 6; } }
        public int actualmax { get { return 9; } }

        public string source { get; set; }
        public string archivefile { get; set; }
        public string destination { get; set; }
        public string password { get; set; }
        public List<string> fileList { get; set; } = new List<string>();
        public int complvl { get; set; }
        public bool bappend { get; set; }
        public bool brecsubdir { get; set; }
        public bool boverwrite { get; set; }
        public bool bfolderstruct { get; set; }
        public bool bnewer { get; set; }
        public bool bArchiveAttributeOff { get; set; }
        /// <summary>Piped wildcard masks of names to leave out.</summary>
        public string mask { get; set; }
        /// <summary>The folder that entry names are made relative to when the folder structure is kept.</summary>
        public string relativePath { get; set; }
    }
}
