/*
 * Writes raw bytes to a file in the log files directory, creating it or truncating an existing
 * one. On Dispose it closes the file and deletes it unless SetValid was called first, so a partly
 * written file survives only when the caller marks it complete. Unlike DeviceLogFile, it writes no
 * header and uses the given file name unchanged.
 */
using System;
using System.IO;

namespace DDCore {
    public sealed class CompleteDeviceLogFile : IDisposable {
        private readonly String m_filePathAndName;
        private readonly BinaryWriter m_bw;
        private bool m_valid;

        public CompleteDeviceLogFile(String fileName) {
            // The name is joined to the directory with a backslash, so fileName must be a bare
            // name; e.g. "a.bin" becomes LogFilesPath followed by "\a.bin".
            this.m_filePathAndName = String.Format("{0}\\{1}", Util.Directories.LogFilesPath, fileName);
            this.m_bw = new BinaryWriter(new FileStream(this.m_filePathAndName, FileMode.Create));
        }

        public void SetValid() {
            this.m_valid = true;
        }

        public void WriteByte(Byte value) {
            this.m_bw.Write(value);
        }

        public void WriteBytes(Byte[] value) {
            this.m_bw.Write(value);
        }

        public void WriteBytes(Byte[] value, Int32 offset, Int32 count) {
            this.m_bw.Write(value, offset, count);
        }

        public void Dispose() {
            this.m_bw.Close();
            if (!this.m_valid) {
                new FileInfo(this.m_filePathAndName).Delete();
            }
        }
    }
}
