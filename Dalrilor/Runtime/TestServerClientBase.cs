using Dalrilor.Common;
using Dalrilor.Primitives;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Defines the base class for clients which can communicate with instances of the Dalrilor test
    /// server.
    /// </summary>
    public abstract class TestServerClientBase : ITestServerClient
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestServerClientBase"/> class.
        /// </summary>
        /// <param name="endPoint">The IP end point to which the test server is bound</param>
        public TestServerClientBase(EndPoint endPoint)
        {
            // The assignment exists only to throw on null.
            endPoint = endPoint ?? throw new ArgumentNullException(nameof(endPoint));

            this.Client = new HttpClientWrapper();
            this.Client.Timeout = Timeouts.TestServerRequestTimeout;
            // Always plain http, built from the end point's host and port.
            this.Client.BaseAddress = new Uri($"http://{endPoint.GetHost()}:{endPoint.GetPort()}");
        }

        /// <summary>
        /// baseAddress must be an absolute URI, otherwise the Uri constructor throws
        /// UriFormatException.
        /// </summary>
        public TestServerClientBase(string baseAddress)
        {
            baseAddress = baseAddress ?? throw new ArgumentNullException(nameof(baseAddress));

            this.Client = new HttpClientWrapper();
            this.Client.Timeout = Timeouts.TestServerRequestTimeout;
            this.Client.BaseAddress = new Uri(baseAddress);
        }

        /// <summary>
        /// The client is used as is, and its Timeout and BaseAddress are not set here. BaseAddress
        /// must already be set, since requests are relative and the kill and ping events log it.
        /// </summary>
        public TestServerClientBase(IHttpClient client)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            this.Client = client;
        }

        /// <summary>
        /// Gets the HTTP client used to communicate with the test server.
        /// </summary>
        public IHttpClient Client { get; private set; }

        /// <summary>
        /// Gets the URL on the server used to tell the server to stop listening and shut down.
        /// </summary>
        protected virtual string KillUrl
        {
            get
            {
                return "/kill";
            }
        }

        /// <summary>
        /// Gets the URL on the server used to check whether the server is still running.
        /// </summary>
        protected virtual string PingUrl
        {
            get
            {
                return "/ping";
            }
        }

        /// <summary>
        /// Retrieves information on the server process.
        /// </summary>
        /// <typeparam name="T">
        /// The object type into which the JSON response is deserialized.
        /// </typeparam>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the task.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which, when it completes, retrieves information on the process the server is running in.
        /// </returns>
        public virtual async Task<T> GetProcessInfo<T>(CancellationToken cancellationToken)
            where T : IProcessInformation
        {
            // The /qmprocessinfo call is new in Appium 2.0. Appium 1.2 only implemented /ping, and assumed
            // that if the server was still running, the test server was still running as well.
            // To be able to use newer test servers on older devices, we need to implement the same workaround
            // as we used to have to do with Appium 1.2.
            try
            {
                // Retries follow RetryPolicies.Default. Any failure, including bad JSON, ends in
                // default(T).
                HttpResponseMessage response = await RetryPolicies.Default.ExecuteAsync(
                    () => this.Client.GetAsync("/qmprocessinfo", cancellationToken)).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                }
                else
                {
                    // A non-success status gives default(T) rather than an error.
                    return default;
                }
            }
            catch (Exception)
            {
                // Catches everything, including cancellation, so a cancelled call also returns
                // default(T).
                return default;
            }
        }

        /// <summary>
        /// Forcefully shuts down the test server.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the task.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which, when it completes, indicates that the test server has been shut down.
        /// </returns>
        public async Task Kill(CancellationToken cancellationToken)
        {
            // Throws only when the server keeps answering pings past the kill timeout. Errors from
            // /kill itself are absorbed in TryKill.
            if (!await this.TryKill(cancellationToken).ConfigureAwait(false))
            {
                throw new TimeoutException("Another test server is still running on the device. The application cannot be launched");
            }
        }

        /// <summary>
        /// Forcefully shuts down the test server.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the task.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which, when it completes, indicates whether the test server was forcefuly shut down.
        /// </returns>
        public virtual async Task<bool> TryKill(CancellationToken cancellationToken)
        {
            // Order: send /kill and tolerate the expected failures, then poll /ping until it
            // fails. Returns true only if pinging stops within Timeouts.TestServerKillTimeout.
            // Exceptions other than the two caught here propagate.
            try
            {
                TestServerClientEventSource.Instance.KillingTestServer(this.Client.BaseAddress.ToString());
                // The status code is not checked; any response counts as the request having been
                // sent.
                var response = await this.Client.GetAsync(this.KillUrl, cancellationToken).ConfigureAwait(false);
                var res = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                TestServerClientEventSource.Instance.TestServerResponse(this.Client.BaseAddress.ToString(), res);
            }
            catch (TaskCanceledException)
            {
                // HttpClient times out on /kill, but that is expected.
                // Inspired by https://stackoverflow.com/questions/10547895/how-can-i-tell-when-httpclient-has-timed-out
                TestServerClientEventSource.Instance.KillingTestServerCancelled(this.Client.BaseAddress.ToString());
            }
            catch (HttpRequestException ex)
            {
                // It's quite likely the server is not running anymore
                // (which is OK)
                TestServerClientEventSource.Instance.KillingTestServerFailed(this.Client.BaseAddress.ToString(), ex.Message);
            }

            // We have to await here because if we don't, HttpClient sometimes selects a socket
            // that is already listening to localhost:17321.
            Task killServerTask = Task.Run(async () =>
            {
                // Exits only when Ping returns false. Ping also returns false on cancellation, so
                // a cancelled token during a ping ends the loop as if the server were gone.
                while (true)
                {
                    if (!await this.Ping(cancellationToken).ConfigureAwait(false))
                    {
                        // If we can not ping the server, it's either not ready yet or has been
                        // destroyed. Exit the loop.
                        TestServerClientEventSource.Instance.TestServerKilled(this.Client.BaseAddress.ToString());
                        break;
                    }

                    TestServerClientEventSource.Instance.TestServerAlive(this.Client.BaseAddress.ToString());

                    // Ping the Test Server, and see if we get a reaction. We don't
                    // ping too aggressively so as not to cause too much issue with
                    // HttpClient (esp. in combination with testhost.exe)
                    await Task.Delay(Timeouts.TestServerKillPingInterval, cancellationToken).ConfigureAwait(false);
                }
            });

            // Whichever finishes first wins. Awaiting the finished poll task rethrows its failure,
            // such as a cancelled delay.
            if (await Task.WhenAny(killServerTask, Task.Delay(Timeouts.TestServerKillTimeout)).ConfigureAwait(false) == killServerTask)
            {
                // We had a timely response
                await killServerTask.ConfigureAwait(false);
                return true;
            }

            // We did not have a response within the timeout
            return false;
        }

        /// <summary>
        /// Checks whether the test server is available.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the task.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/>, which, when it completes, indicates whether or not the test server
        /// is available.
        /// </returns>
        public virtual async Task<bool> Ping(CancellationToken cancellationToken)
        {
            // Any response, even an error status, counts as alive. Only transport failures and
            // timeouts count as down. TaskCanceledException covers both the client timeout and a
            // cancelled token, so cancellation reads as "not running" instead of throwing.
            try
            {
                var response = await this.Client.GetAsync(this.PingUrl, cancellationToken).ConfigureAwait(false);
                var res = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                TestServerClientEventSource.Instance.TestServerPingResponse(this.Client.BaseAddress.ToString(), res);

                // Ping worked, the server is running and listening
                return true;
            }
            catch (HttpRequestException)
            {
                // Ping failed, the test application is not running
                return false;
            }
            catch (SocketException)
            {
                // Ping failed, the test application is not running
                return false;
            }
            catch (IOException)
            {
                // Ping failed, the test application is not running
                return false;
            }
            catch (TaskCanceledException)
            {
                // Ping failed, the test application is not running
                return false;
            }
        }

        /// <summary>
        /// Waits for the test server to become ready; that is, to start listening to calls.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the task.
        /// </param>
        /// <param name="timeout">
        /// The time to wait for the test server to be ready.
        /// </param>
        public async Task WaitForReady(CancellationToken cancellationToken, TimeSpan? timeout = default)
        {
            bool ready = false;
            Stopwatch stopwatch = new Stopwatch();

            stopwatch.Start();

            // A null timeout falls back to Timeouts.TestServerStartTimeout.
            if (!timeout.HasValue)
            {
                timeout = Timeouts.TestServerStartTimeout;
            }

            // Elapsed time includes IsReady calls. With a zero timeout the loop never runs and the
            // method throws without calling IsReady.
            while (!ready && stopwatch.ElapsedMilliseconds < timeout.Value.TotalMilliseconds)
            {
                ready = await this.IsReady(cancellationToken).ConfigureAwait(false);
                // Checked after IsReady, so a cancelled wait throws even when IsReady just
                // reported ready.
                cancellationToken.ThrowIfCancellationRequested();

                if (!ready)
                {
                    // No delay once time is up, so it does not sleep past the deadline. A 10 s
                    // timeout with a 500 ms interval allows about 20 checks.
                    if (stopwatch.ElapsedMilliseconds < timeout.Value.TotalMilliseconds)
                    {
                        await Task.Delay(Timeouts.TestServerStartPingInterval, cancellationToken).ConfigureAwait(false);
                    }
                }
            }

            if (!ready)
            {
                throw new TimeoutException($"The test server did not start within the timeout of {Timeouts.TestServerStartTimeout.TotalSeconds}s.");
            }
        }

        /// <summary>
        /// Starts the application under test.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the task.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> that starts the application under test.
        /// </returns>
        /// <remarks>
        /// This function is only needed on Android and iOS applications, where the device provider
        /// can not directly launch the main activity of an application. The behavior for iOS instead
        /// depends on the underlying driver used.
        ///
        /// On Android 4.x/5.1.x and 6.0, the main activity of the application is not launched and
        /// Dalrilor.Android.Driver will use testdevice.apk to launch the application's main activity.
        ///
        /// On iOS, Dalrilor.iOS.Driver does not launch the main activity, because doing it itself
        /// gives certain capabilities with regards to debugging/knowing the PID of the app, etc.
        ///
        /// </remarks>
        public virtual Task StartApplication(CancellationToken cancellationToken)
        {
            // Throws unless a subclass overrides it. The remarks say which platforms need it.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Checks whether the application under test is currently running.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the task.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which, when it completes, indicates whether the application under test is running.
        /// </returns>
        public virtual Task<bool> IsApplicationRunning(CancellationToken cancellationToken)
        {
            // Throws unless a subclass overrides it.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Checks whether the test server has started.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the task.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which, when it completes, indicates whether the test server is running.
        /// </returns>
        public abstract Task<bool> IsReady(CancellationToken cancellationToken);
    }
}
