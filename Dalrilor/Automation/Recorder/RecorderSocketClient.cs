using Dalrilor.Automation.Calabash;
using Dalrilor.Common;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Automation.Recorder
{
    /// <summary>
    /// Reads the actions the test server records from its recorder socket, one JSON object a line
    /// (<c>{"action", "widget", "actionData"}</c>), and hands each to the registered recorder clients.
    /// </summary>
    public sealed class RecorderSocketClient : IRecorderSocketClient
    {
        private readonly TcpClient client;
        private readonly WidgetClassFactory widgetClassFactory;
        private readonly List<IRecorderClient> recorderClients = new List<IRecorderClient>();
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private Task readTask;

        private RecorderSocketClient(TcpClient client, WidgetClassFactory widgetClassFactory)
        {
            this.client = client;
            this.widgetClassFactory = widgetClassFactory;
        }

        /// <summary>
        /// Connects to the recorder socket of a test server and starts reading recorded actions.
        /// </summary>
        /// <param name="endPoint">The local end of the recorder socket's port forward.</param>
        /// <param name="widgetClassFactory">Types the widgets of the recorded actions.</param>
        /// <param name="cancellationToken">Cancels the connection attempt.</param>
        /// <returns>The connected client.</returns>
        public static async Task<RecorderSocketClient> Connect(EndPoint endPoint, WidgetClassFactory widgetClassFactory, CancellationToken cancellationToken)
        {
            TcpClient tcpClient = new TcpClient();
            await tcpClient.ConnectAsync(endPoint.GetHost(), endPoint.GetPort(), cancellationToken).ConfigureAwait(false);

            RecorderSocketClient recorder = new RecorderSocketClient(tcpClient, widgetClassFactory);
            recorder.readTask = Task.Run(recorder.Read);
            return recorder;
        }

        /// <inheritdoc/>
        public Task RegisterRecorderClient(IRecorderClient client)
        {
            lock (this.recorderClients)
            {
                this.recorderClients.Add(client);
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task ReleaseRecorderClient(IRecorderClient client)
        {
            lock (this.recorderClients)
            {
                this.recorderClients.Remove(client);
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.cancellation.Cancel();
            this.client.Dispose();
        }

        /// <summary>
        /// Turns one recorded line into a <see cref="RecorderAction"/>.
        /// </summary>
        /// <param name="line">The JSON object the test server wrote.</param>
        /// <returns>The action, with its widget typed through the widget classes.</returns>
        internal RecorderAction ToAction(string line)
        {
            JObject entry = JObject.Parse(line);
            CalabashWidgetList widgets = new CalabashWidgetList();
            widgets.AddRange(new[] { entry["widget"].ToObject<WidgetInformation>() }, MobileOperatingSystem.Android, true, this.widgetClassFactory);

            return new RecorderAction()
            {
                Action = (string)entry["action"],
                Widget = widgets.SingleOrDefault(),
                ActionData = entry["actionData"]?.ToObject<Dictionary<string, object>>() ?? new Dictionary<string, object>(),
            };
        }

        private async Task Read()
        {
            using (StreamReader reader = new StreamReader(this.client.GetStream()))
            {
                while (!this.cancellation.IsCancellationRequested)
                {
                    string line;

                    try
                    {
                        line = await reader.ReadLineAsync(this.cancellation.Token).ConfigureAwait(false);
                    }
                    catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is OperationCanceledException)
                    {
                        return;
                    }

                    if (line == null)
                    {
                        return;
                    }

                    RecorderAction action = this.ToAction(line);
                    IRecorderClient[] clients;

                    lock (this.recorderClients)
                    {
                        clients = this.recorderClients.ToArray();
                    }

                    foreach (IRecorderClient recorderClient in clients)
                    {
                        recorderClient.OnActionRecorded(action);
                    }
                }
            }
        }
    }
}
