using System;
using System.IO.Ports;
using System.Reflection;
using System.Threading;

namespace Unit.Tests
{
    /// <summary>
    /// Mono's SerialPort never raises DataReceived (its OnDataReceived is never called). Under Mono
    /// this raises it for an open port whenever bytes are waiting, on a worker thread as .NET does;
    /// elsewhere it does nothing.
    /// </summary>
    internal sealed class SerialDataEvents : IDisposable
    {
        private readonly SerialPort port;
        private volatile bool stopped;

        public SerialDataEvents(SerialPort port)
        {
            this.port = port;
            if (Type.GetType("Mono.Runtime") != null)
            {
                new Thread(this.Raise) { IsBackground = true }.Start();
            }
        }

        private void Raise()
        {
            MethodInfo onDataReceived = typeof(SerialPort).GetMethod(
                "OnDataReceived", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
            ConstructorInfo chars = typeof(SerialDataReceivedEventArgs).GetConstructor(
                BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(SerialData) }, null);
            while (!this.stopped)
            {
                try
                {
                    if (this.port.IsOpen && this.port.BytesToRead > 0)
                    {
                        onDataReceived.Invoke(this.port, new[] { chars.Invoke(new object[] { SerialData.Chars }) });
                    }
                }
                catch (Exception)
                {
                    // The port was closed under us.
                }
                Thread.Sleep(5);
            }
        }

        public void Dispose()
        {
            this.stopped = true;
        }
    }
}
