using System;

namespace BelveNex.Plugins.File.Runtime.Core
{
  public  class FileInfoConstruct
    {

        /// <summary>
        /// Get or set file name 
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Get or set File size
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Get or set File created time
        /// </summary>
        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// Get or set File modified time
        /// </summary>
        public DateTime ModifiedOn { get; set; }

        /// <summary>
        /// Get or set File accessed time
        /// </summary>
        public DateTime AccessedOn { get; set; }

        /// <summary>
        /// Get or set IsFolder flag 
        /// </summary>
        public bool IsFolder { get; set; }

        /// <summary>
        /// Get or set IsReadOnly file flag
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Get or set IsArchived file flag
        /// </summary>
        public bool IsArchive { get; set; }

        /// <summary>
        /// Get or set IsSystem file flag
        /// </summary>
        public bool IsSystem { get; set; }

        /// <summary>
        /// Get or set IsHidden file flag
        /// </summary>
        public bool IsHidden { get; set; }

        /// <summary>
        /// Get or set IsCompressed file flag
        /// </summary>
        public bool IsCompressed { get; set; }

        /// <summary>
        /// Get or set IsAccessible file flag
        /// </summary>
        public bool IsAccessible { get; set; }


    }
}
