// Replacement for System.IO.Ports.SerialPort, for 007's SMS under Mono. Mono's SerialPort blocks in
// ReadExisting when nothing is waiting (SMS reads until an empty answer, as .NET allows), raises no
// DataReceived, and cannot open a pseudo-terminal (the GSM modem stand-in's port). This one
// opens the device file, sets it to raw mode at the given speed with stty, reads it on a
// background thread, returns at once from ReadExisting and raises DataReceived on a pool thread
// when data comes.
// Only the members SMS calls. Types compiled into the program win over System's (warning CS0436).
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace System.IO.Ports
{
    public class SerialPort : IDisposable
    {
        private readonly int baudRate;
        private FileStream stream;
        private readonly StringBuilder received = new StringBuilder();
        private Thread reader;

        public SerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            PortName = portName;
            this.baudRate = baudRate;
        }

        public string PortName { get; private set; }

        public bool IsOpen { get { return stream != null; } }

        public event SerialDataReceivedEventHandler DataReceived;

        public void Open()
        {
            if (IsOpen)
            {
                throw new InvalidOperationException("The port is already open.");
            }
            using (Process stty = Process.Start(new ProcessStartInfo("stty", "-F " + PortName + " " + baudRate + " raw -echo") { UseShellExecute = false }))
            {
                stty.WaitForExit();
            }
            FileStream s = new FileStream(PortName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            stream = s;
            reader = new Thread(() => Read(s));
            reader.IsBackground = true;
            reader.Start();
        }

        private void Read(FileStream s)
        {
            byte[] buffer = new byte[4096];
            try
            {
                int n;
                while (stream == s && (n = s.Read(buffer, 0, buffer.Length)) > 0)
                {
                    lock (received)
                    {
                        received.Append(Encoding.ASCII.GetString(buffer, 0, n));
                    }
                    //如真的串口：事件在另一线程上引发，读线程接着读（处理者可以等待回复）
                    SerialDataReceivedEventHandler handler = DataReceived;
                    if (handler != null)
                    {
                        ThreadPool.QueueUserWorkItem(_ => handler(this, null));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void Write(string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        //已收到的数据，没有时为空
        public string ReadExisting()
        {
            lock (received)
            {
                string s = received.ToString();
                received.Clear();
                return s;
            }
        }

        public void DiscardInBuffer()
        {
            lock (received)
            {
                received.Clear();
            }
        }

        public void DiscardOutBuffer() { }

        public void Close()
        {
            FileStream s = stream;
            stream = null;
            if (s != null)
            {
                s.Dispose();
            }
        }

        public void Dispose() { Close(); }
    }
}
