/*
 * Connect opens a client stream to a named pipe and wraps it in a reader and a writer; Send writes
 * one line and Receive blocks for one. A failed connect is only logged, leaving IsConnected false
 * for the caller to check.
 */
using System;
using System.IO;
using System.IO.Pipes;

namespace Uninstaller.AgentUtil
{
    /// <summary>
    /// Line-based client of a local named pipe.
    /// </summary>
    public class SecurePipeClient
    {
        private NamedPipeClientStream pipeClient;
        private StreamReader reader;
        private StreamWriter writer;

        public bool IsConnected
        {
            get { return pipeClient != null && pipeClient.IsConnected; }
        }

        public void Connect(string pipeName, int timeoutMs)
        {
            try
            {
                // "." names the local machine.
                pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
                pipeClient.Connect(timeoutMs);
                reader = new StreamReader(pipeClient);
                writer = new StreamWriter(pipeClient);
            }
            catch (Exception ex)
            {
                ECLogger.ErrorLog("Connect : Exception caught : {0}", ex.Message);
            }
        }

        public void Send(string msg)
        {
            writer.WriteLine(msg);
            // StreamWriter buffers, so without Flush the server would not see the line.
            writer.Flush();
        }

        /// <summary>
        /// Waits for the next line; "" once the server has closed the pipe.
        /// </summary>
        public string Receive()
        {
            return reader.ReadLine() ?? "";
        }
    }
}
