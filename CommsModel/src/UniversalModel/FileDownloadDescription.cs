namespace UniversalModel
{
    using System;
    using static DorlaTia.BlackfinCore.FilesystemCommands;

    /// <summary>
    /// describes the part of a remote file to download
    /// </summary>
    internal class FileDownloadDescription
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileDownloadDescription"/> class.
        /// </summary>
        /// <param name="dirID">
        /// the directory holding the file
        /// </param>
        /// <param name="fileID">
        /// the file id
        /// </param>
        /// <param name="remoteFileStartAddress">
        /// the address within the remote file to start from
        /// </param>
        /// <param name="remoteFileLength">
        /// the number of bytes to download
        /// </param>
        public FileDownloadDescription(DirectoryIDs dirID, UInt16 fileID, UInt32 remoteFileStartAddress, UInt32 remoteFileLength)
        {
            // Start address and length are remote file offsets in bytes; the range is start to
            // start plus length.
            this.DirID = dirID;
            this.FileID = fileID;
            this.RemoteFileStartAddress = remoteFileStartAddress;
            this.RemoteFileLength = remoteFileLength;
        }

        public DirectoryIDs DirID { get; private set; }

        public UInt16 FileID { get; private set; }

        public UInt32 RemoteFileStartAddress { get; private set; }

        public UInt32 RemoteFileLength { get; private set; }
    }
}
