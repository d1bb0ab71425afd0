/*
 * Keeps one secure pipe client for the named pipe "AgentInstallerPipe". connectPipe must run
 * first, because sendpipe and ReceivePipe use the client it creates and would hit a null reference
 * before then.
 */
using Uninstaller.AgentUtil;

namespace Uninstaller.models
{
    public class UEMSInstallWrapper
    {
        string statusmsg;
        SecurePipeClient _SecurePipeClient;
        public string getStatus()
        {
            return statusmsg;
        }
        public void sendpipe(string msg)
        {
            if (_SecurePipeClient.IsConnected)
            {
                _SecurePipeClient.Send(msg);
            }
        }
        public string ReceivePipe()
        {
            string msg = "";
            // When the pipe isn't connected, nothing is read and the empty string is returned.
            if (_SecurePipeClient.IsConnected)
            {
                msg = _SecurePipeClient.Receive();
            }
            return msg;
        }
        public void connectPipe()
        {
            _SecurePipeClient = new SecurePipeClient();
            _SecurePipeClient.Connect("AgentInstallerPipe", 30000);

            if (_SecurePipeClient.IsConnected)
            {
                ECLogger.InfoLog("pipe connected");
            }
            else
            {
                ECLogger.InfoLog("pipe failed");
            }
        }
    }
}
