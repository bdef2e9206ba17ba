using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using CommRS232;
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

        private static readonly HashSet<Common.DeviceDriverModule> m_subscribed = new HashSet<Common.DeviceDriverModule>();

        /// <summary>
        /// The program's one instance of the module (from its DeviceDriverModuleManager). A
        /// module raises ConnectResult with no check for subscribers, so it gets one here, as the
        /// connect form gives it one.
        /// </summary>
        public static T Module<T>() where T : Common.DeviceDriverModule
        {
            T module = LogManIIPCApp.DeviceDriverModuleManager.GetInstance().Modules.OfType<T>().Single();
            lock (m_subscribed)
            {
                if (m_subscribed.Add(module))
                    module.ConnectResult += delegate { };
            }
            return module;
        }

        /// <summary>
        /// The module's driver, as its forms use it.
        /// </summary>
        public static DeviceDriver DriverOf(Common.DeviceDriverModule module)
        {
            return (DeviceDriver)typeof(Common.DeviceDriverModule).GetField("m_driver", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(module);
        }

        /// <summary>
        /// Connects the module on COM&lt;port&gt; as the connect form does, and returns what it
        /// reports first.
        /// </summary>
        public static Common.DeviceDriverModuleEventArgs Connect(Common.DeviceDriverModule module, int port, int timeoutMs = 120000)
        {
            return Await<Common.DeviceDriverModuleEventArgs>(h => module.ConnectResult += h, h => module.ConnectResult -= h,
                () => module.Connect(RS232CommChannel.GetInstance(port)), timeoutMs);
        }

        /// <summary>
        /// Disconnects the module and waits until its driver has stopped.
        /// </summary>
        public static void Disconnect(Common.DeviceDriverModule module)
        {
            module.Disconnect();
            DeviceDriver driver = DriverOf(module);
            for (int i = 0; i < 1600 && driver.Status != DeviceDriverStatus.Stopped; i++)
                Thread.Sleep(25);
            Assert.Equal(DeviceDriverStatus.Stopped, driver.Status);
        }
    }
}
