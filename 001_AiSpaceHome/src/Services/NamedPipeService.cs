/*
 * Listens on a local named pipe for JSON messages that describe an installed product, and passes
 * each complete one to the card list view so it can refresh that card's install state. Start runs
 * the accept loop on a background task. The loop serves one client at a time and reads everything
 * the client writes until it closes its end. It then hands the joined text to ProcessMessage,
 * which deserializes it into ProductInfo and calls the view on a new thread.
 */
using Newtonsoft.Json;
using System;
using System.IO.Pipes;
using System.IO;
using System.Threading.Tasks;
using System.Security.Principal;


namespace AiSpaceHome.Services

{
    class NamedPipeService
    {
        public NamedPipeService()
        {
        }

        public void Start()
        {
            Task.Factory.StartNew(StartServer);
        }
        private void StartServer()
        {
            // Any exception other than IOException escapes to this outer catch, which ends the
            // while loop, and the pipe is then no longer served.
            try
            {
                while (true)
                {
                    // With a limit of one instance, a second client can't connect until this
                    // stream is disposed and the loop creates the next server.
                    using (var pipeServer = new NamedPipeServerStream("aispipe", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        // A failed connection, such as a client that drops mid-message, loses only
                        // its own message; the pipe is then created again for the next client.
                        try
                        {
                            pipeServer.WaitForConnection();
                            using (var sr = new StreamReader(pipeServer))
                            {
                                string message = "";
                                string temp = "";
                                // Lines are joined with no separator, so a JSON body written over
                                // several lines still parses. The loop ends only when the client
                                // closes its end of the pipe.
                                while ((temp = sr.ReadLine()) != null)
                                {
                                    message += temp;
                                }
                                if(!string.IsNullOrEmpty(message))
                                    ProcessMessage(message);
                            }
                        }
                        catch (IOException)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void ProcessMessage(string message)
        {
            try
            {
                // Text that isn't valid JSON throws into the catch below and is dropped. A body of
                // just null deserializes to null, and the next line then throws into the same
                // catch.
                ProductInfo productInfo = JsonConvert.DeserializeObject<ProductInfo>(message);
                if (string.IsNullOrEmpty(productInfo.productName) ||
                    string.IsNullOrEmpty(productInfo.productVersion) ||
                    string.IsNullOrEmpty(productInfo.installPath))
                    return;//改代表用户新安装一个应用，此时无需更新界面状态

                // The view call runs on its own thread, so the pipe loop can return to waiting for
                // the next client without waiting on the UI update.
                System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    AiSpaceHome.Views.Components.CardListView.UpdateCardIPCStatus(productInfo.productName, productInfo.productVersion, productInfo.installPath, productInfo.installStatus);
                }));
                thread.Start();
            }
            catch (Exception)
            {
            }
        }
    }

    public class ProductInfo
    {
        public string productName { get; set; }
        public string productVersion { get; set; }
        public string installPath { get; set; }

        public int installStatus { get; set; }
    }


}
