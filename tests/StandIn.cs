using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DDCore;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The stand-in controller of stubs/Controller on the far end of a serial line, for the
    /// program's COM&lt;port&gt;.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        public readonly SerialLine Line;
        private readonly Process m_process;

        public StandIn(string family, int port, params string[] switches)
        {
            Line = new SerialLine(port);
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Controller.exe");
            m_process = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\" {3}", exe, family, Line.FarEnd, string.Join(" ", switches)))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            Assert.Equal("ready", m_process.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            if (!m_process.HasExited)
                m_process.Kill();
            m_process.WaitForExit();
            Line.Dispose();
        }
    }

    /// <summary>
    /// Runs driver requests the way the program's forms do: subscribe, request, wait for the
    /// response on the driver thread.
    /// </summary>
    internal static class Jobs
    {
        /// <summary>
        /// The response to request, which must be accepted.
        /// </summary>
        public static T Await<T>(Action<EventHandler<T>> subscribe, Action<EventHandler<T>> unsubscribe, Func<bool> request, int timeoutMs = 120000) where T : EventArgs
        {
            T response = null;
            ManualResetEvent done = new ManualResetEvent(false);
            EventHandler<T> handler = (s, e) => { response = e; done.Set(); };
            subscribe(handler);
            try
            {
                Assert.True(request());
                Assert.True(done.WaitOne(timeoutMs), "no response");
                return response;
            }
            finally
            {
                unsubscribe(handler);
            }
        }

        /// <summary>
        /// Starts the driver on the channel and returns the connection status it reports.
        /// </summary>
        public static ConnectionStatus Connect(DeviceDriver driver, CommCore.CommChannel channel, int timeoutMs = 120000)
        {
            return Await<ConnectionStatusEventArgs>(h => driver.ConnectionStatusChanged += h, h => driver.ConnectionStatusChanged -= h, () => driver.Start(channel), timeoutMs).Status;
        }

        /// <summary>
        /// Stops the driver and waits until it has stopped.
        /// </summary>
        public static void Disconnect(DeviceDriver driver)
        {
            driver.Stop();
            for (int i = 0; i < 400 && driver.Status != DeviceDriverStatus.Stopped; i++)
                Thread.Sleep(25);
            Assert.Equal(DeviceDriverStatus.Stopped, driver.Status);
        }
    }
}
