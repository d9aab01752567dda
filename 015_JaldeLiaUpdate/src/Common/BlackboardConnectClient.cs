/*
 * Asks another local process, listening on a fixed named pipe, to close its window by sending it a
 * single command byte. If nothing is listening, the request is dropped without an error.
 */
using System;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace JaldeLia.Update.Common
{
    public class BlackboardConnectClient
    {
        private const string _pipeName = "JaldeLiaUpdateConnect_2020-7-29_7A9E14FF-97B4-4949-B27F-666E0716EB31";
        private const byte _closeWindowCommand = 1;

        public async Task Close()
        {
            using (var pipeClient = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut))
            {
                try
                {
                    // This connect is synchronous, so the caller is blocked for up to 500 ms
                    // before the first await.
                    pipeClient.Connect(500);
                }
                catch (TimeoutException)
                {
                    return;
                }
                if (!pipeClient.IsConnected)
                {
                    return;
                }

                pipeClient.WriteByte(_closeWindowCommand);
                await pipeClient.FlushAsync();
            }
        }
    }
}
