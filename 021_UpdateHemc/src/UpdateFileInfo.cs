/*
 * Holds a partial download's file along with its recorded build and checksum.
 */
using System.IO;
using System.Security.Cryptography;

namespace UpdateHemc
{
    class UpdateFileInfo
    {
        public FileInfo File;
        public string Build;
        public string Checksum;
    }
}
