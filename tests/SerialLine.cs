using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A pseudo-terminal pair from socat, as the program uses it: COM&lt;port&gt; in the current
    /// folder is the program's end, FarEnd the controller's. The LD_PRELOAD library of stubs/
    /// lets SerialPort open it (test.sh loads it).
    /// </summary>
    internal sealed class SerialLine : IDisposable
    {
        public readonly int Port;
        public readonly string FarEnd;
        private readonly string m_link;
        private readonly Process m_socat;

        public SerialLine(int port)
        {
            Port = port;
            string folder = Path.Combine(Path.GetTempPath(), "line" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            FarEnd = Path.Combine(folder, "controller");
            m_link = Path.Combine(Environment.CurrentDirectory, "COM" + port);
            File.Delete(m_link);
            m_socat = Process.Start(new ProcessStartInfo("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", m_link, FarEnd)) { UseShellExecute = false });
            for (int i = 0; i < 100 && !(File.Exists(m_link) && File.Exists(FarEnd)); i++)
                Thread.Sleep(50);
        }

        public void Dispose()
        {
            if (!m_socat.HasExited)
                m_socat.Kill();
            m_socat.WaitForExit();
            File.Delete(m_link);
            File.Delete(FarEnd);
        }
    }
}
