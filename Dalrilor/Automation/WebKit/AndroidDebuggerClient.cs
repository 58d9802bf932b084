/*
 * Translates each browser-automation request into Chrome DevTools protocol commands sent through
 * one shared IDebuggerSession, and turns the typed responses back into plain values, node ids or
 * RemoteObject handles. Most methods call EnsureValid first and then await Session.SendAsync. A
 * response is either cast directly or converted with `as` to the expected CommandResponse type, so
 * a reply of any other type leads to an exception when its members are read. GetElements chains
 * several DOM search commands, and Navigate pairs a load-event subscription with the navigate
 * command. The client holds only the session, and Dispose disposes it.
 */
using MasterDevs.ChromeDevTools;
using MasterDevs.ChromeDevTools.Protocol.Chrome.DOM;
using MasterDevs.ChromeDevTools.Protocol.Chrome.Runtime;
using Nito.AsyncEx;
using Dalrilor.Runtime;
using Dalrilor.Runtime.WebKit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Automation.WebKit
{
    /// <summary>
    /// Provides an interface to communicate with browsers on Android.
    /// </summary>
    public class AndroidDebuggerClient : IDebuggerClient
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AndroidDebuggerClient"/> class.
        /// </summary>
        /// <param name="session">
        /// The connection to use to communicate with Chrome.
        /// </param>
        public AndroidDebuggerClient(IDebuggerSession session)
        {
            // The session is stored as given without a null check; a null session is caught later
            // by EnsureValid in the methods that call it.
            this.Session = session;
        }

        /// <summary>
        /// Gets the Chrome session to use to communicate with Chrome on Android.
        /// </summary>
        public IDebuggerSession Session { get; private set; }

        /// <inheritdoc/>
        public bool CanDispatchKeyEvent => true;

        /// <inheritdoc/>
        public async Task<object> CallFunctionOn(string objectId, string function, bool returnByValue, IEnumerable<object> arguments, CancellationToken cancellationToken)
        {
            this.EnsureValid();

            var chromeArguments = new List<CallArgument>();
            // A null argument list is sent as an empty array, so the function runs with no
            // arguments.
            if (arguments != null)
            {
                foreach (var argument in arguments)
                {
                    // A RemoteObject is passed by its ObjectId so the page receives the live
                    // object it refers to. Any other value is sent as a serialized Value. For
                    // example, the arguments {element handle, 5} become one CallArgument by id and
                    // one with Value 5.
                    if (argument is Dalrilor.Runtime.WebKit.RemoteObject)
                    {
                        chromeArguments.Add(new CallArgument()
                        {
                            ObjectId = ((Dalrilor.Runtime.WebKit.RemoteObject)argument).ObjectId
                        });
                    }
                    else
                    {
                        chromeArguments.Add(new CallArgument()
                        {
                            Value = argument
                        });
                    }
                }
            }

            var response = await this.Session.SendAsync(new CallFunctionOnCommand()
            {
                ObjectId = objectId,
                FunctionDeclaration = function,
                Arguments = chromeArguments.ToArray(),
                ReturnByValue = returnByValue
            }, cancellationToken).ConfigureAwait(false);

            // A protocol-level error, such as an unknown objectId, is raised as a plain Exception
            // carrying the browser's message.
            if (response is ErrorResponse errorResponse)
            {
                throw new Exception(errorResponse.Error.Message);
            }

            // This direct cast throws InvalidCastException if the reply is neither an error nor
            // the expected response type.
            var result = (CommandResponse<CallFunctionOnCommandResponse>)response;

            // A script exception thrown by the called function is raised to the caller.
            if (result?.Result?.WasThrown == true)
            {
                throw new Exception(result.Result.Result?.Description);
            }

            // With returnByValue the raw JSON value is returned. Otherwise the result is wrapped
            // as a RemoteObject handle, which can later be passed to GetProperties or back into
            // CallFunctionOn as an argument.
            if (returnByValue)
            {
                return result?.Result?.Result?.Value;
            }

            var remoteObject = result?.Result?.Result;
            if (remoteObject == null)
            {
                // A missing result object, for example from a null response, yields null rather
                // than an empty handle.
                return null;
            }

            return new Dalrilor.Runtime.WebKit.RemoteObject()
            {
                ObjectId = remoteObject.ObjectId
            };
        }

        /// <inheritdoc/>
        public async Task DispatchKeyEvent(char key, CancellationToken cancellationToken)
        {
            this.EnsureValid();

            // A single "char" event inserts the character as typed text. No keyDown or keyUp
            // events are sent, so key handlers that listen only for those may not fire.
            await this.Session.SendAsync(new MasterDevs.ChromeDevTools.Protocol.Chrome.Input.DispatchKeyEventCommand()
            {
                Type = "char",
                Text = key.ToString(),

                // Unmodified representation of the key. String 
                // representing the physical keyboard key pressed 
                // (ignoring the keyboard layout) and also not 
                // including any key code modifier's state 
                // (e.g. 'ctrl' or 'shift').
                UnmodifiedText = key.ToString(),
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task Reload(bool ignoreCache, CancellationToken cancellationToken)
        {
            this.EnsureValid();

            // The response is not inspected; awaiting it only waits until the browser acknowledges
            // the reload.
            var result = await this.Session.SendAsync(new MasterDevs.ChromeDevTools.Protocol.Chrome.Page.ReloadCommand()
            {
                IgnoreCache = ignoreCache
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public Task<Dictionary<string, string>> GetAttributes(long elementId, CancellationToken cancellationToken)
        {
            // The method is not async, so this throws at call time instead of returning a faulted
            // task.
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public async Task<long> GetDocumentNodeId(CancellationToken cancellationToken)
        {
            this.EnsureValid();

            var root = await this.Session.SendAsync(new GetDocumentCommand(), cancellationToken).ConfigureAwait(false) as CommandResponse<GetDocumentCommandResponse>;
            // Only the root's NodeId is returned; the rest of the returned tree is discarded.
            return root.Result.Root.NodeId;
        }

        /// <inheritdoc/>
        public async Task Flick(int xCoordinate, int xOffset, int yCoordinate, int yOffset, int speed, CancellationToken cancellationToken)
        {
            // This does not call EnsureValid, so a null Session shows up as a
            // NullReferenceException from this call. Distances are offsets from the start point
            // (x, y), passed straight to the browser's scroll gesture.
            var result = await this.Session.SendAsync(new MasterDevs.ChromeDevTools.Protocol.Chrome.Input.SynthesizeScrollGestureCommand()
            {
                X = xCoordinate,
                XDistance = xOffset,
                Y = yCoordinate,
                YDistance = yOffset,
                Speed = speed
            }).ConfigureAwait(false) as CommandResponse<MasterDevs.ChromeDevTools.Protocol.Chrome.Input.SynthesizeScrollGestureCommandResponse>;
        }

        /// <inheritdoc/>
        public async Task Click(int x, int y, CancellationToken cancellationToken)
        {
            // A single 50 ms tap at page coordinates. With the "default" source type the browser
            // chooses the input source. Like Flick, this skips EnsureValid.
            await this.Session.SendAsync(new MasterDevs.ChromeDevTools.Protocol.Chrome.Input.SynthesizeTapGestureCommand()
            {
                X = x,
                Y = y,
                Duration = 50,
                TapCount = 1,
                GestureSourceType = "default"
            }).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<long[]> GetElements(string query, CancellationToken cancellationToken)
        {
            this.EnsureValid();

            // The result is ignored. Requesting the document is needed because the browser only
            // assigns node ids to search results after the document has been fetched.
            await this.GetDocumentNodeId(cancellationToken).ConfigureAwait(false);

            var elements = await this.Session.SendAsync(new PerformSearchCommand()
            {
                Query = query
            }, cancellationToken).ConfigureAwait(false) as CommandResponse<PerformSearchCommandResponse>;

            // When there are no hits, an empty array is returned at once, and no results are
            // fetched or discarded.
            if (elements.Result.ResultCount == 0)
            {
                return Array.Empty<long>();
            }

            // ToIndex is exclusive, so with ResultCount 3 the range 0..3 returns the node ids at
            // indices 0, 1 and 2, which is every hit.
            var elementIds = await this.Session.SendAsync(new GetSearchResultsCommand()
            {
                SearchId = elements.Result.SearchId,
                FromIndex = 0,
                ToIndex = elements.Result.ResultCount
            }, cancellationToken).ConfigureAwait(false) as CommandResponse<GetSearchResultsCommandResponse>;

            // The search is released in the browser only after its results have been fetched. The
            // ids already returned stay valid.
            await this.Session.SendAsync(new DiscardSearchResultsCommand()
            {
                SearchId = elements.Result.SearchId
            }, cancellationToken).ConfigureAwait(false);

            return elementIds.Result.NodeIds;
        }

        /// <inheritdoc/>
        public async Task<string> GetOuterHtml(long elementId, CancellationToken cancellationToken)
        {
            this.EnsureValid();

            var response = await this.Session.SendAsync(
                new GetOuterHTMLCommand()
                {
                    NodeId = elementId
                },
                cancellationToken).ConfigureAwait(false) as CommandResponse<GetOuterHTMLCommandResponse>;

            // Returns the element's markup including its own tag, read by the node id from
            // GetElements or GetDocumentNodeId.
            return response.Result.OuterHTML;
        }

        /// <inheritdoc/>
        public async Task<Dictionary<string, string>> GetProperties(string objectId, CancellationToken cancellationToken)
        {
            this.EnsureValid();

            var command = new GetPropertiesCommand();
            command.ObjectId = objectId;
            // With OwnProperties false, properties inherited through the prototype chain are
            // listed too, not only the object's own properties.
            command.OwnProperties = false;
            command.GeneratePreview = false;

            var response = await this.Session.SendAsync(command, cancellationToken).ConfigureAwait(false) as CommandResponse<GetPropertiesCommandResponse>;

            Dictionary<string, string> result = new Dictionary<string, string>();
            // Entries are added in name order. Dictionary.Add throws ArgumentException if two
            // entries share a name.
            foreach (var pair in response.Result.Result.OrderBy(p => p.Name))
            {
                // Only primitive values produce text. Object-valued properties, which have no
                // Value, map to null.
                result.Add(pair.Name, pair.Value?.Value?.ToString());
            }

            return result;
        }

        /// <inheritdoc/>
        public async Task Navigate(string url, CancellationToken cancellationToken)
        {
            this.EnsureValid();

            // In the case where we navigate to the same page (enter the same URL, or navigate to an anchor),
            // we never get a NavigateResponse. The following is a workaround for that.
            AsyncManualResetEvent mre = new AsyncManualResetEvent();
            // On cancellation the event is set so the wait below ends, and the throw after it
            // reports the cancellation.
            cancellationToken.Register(mre.Set);

            // Any load event on the page releases the wait; it is not matched to this particular
            // navigation.
            Action<MasterDevs.ChromeDevTools.Protocol.Chrome.Page.LoadEventFiredEvent> handler = (MasterDevs.ChromeDevTools.Protocol.Chrome.Page.LoadEventFiredEvent action) =>
            {
                mre.Set();
            };

            // The handler is subscribed before page events are enabled and before navigating, so a
            // fast load event is not missed.
            this.Session.Subscribe(handler);

            // The Page domain must be enabled for the browser to send LoadEventFired.
            _ = await this.Session.SendAsync(new MasterDevs.ChromeDevTools.Protocol.Chrome.Page.EnableCommand(), cancellationToken).ConfigureAwait(false) as CommandResponse<MasterDevs.ChromeDevTools.Protocol.Chrome.Page.EnableCommandResponse>;

            // The navigate response is not used. Completion is taken from the load event, which
            // also fires for a same-page navigation.
            var response = await this.Session.SendAsync(new MasterDevs.ChromeDevTools.Protocol.Chrome.Page.NavigateCommand()
            {
                Url = url
            }, cancellationToken).ConfigureAwait(false) as CommandResponse<MasterDevs.ChromeDevTools.Protocol.Chrome.Page.NavigateCommandResponse>;

            // There is no timeout, so without a load event or cancellation this waits
            // indefinitely.
            await mre.WaitAsync().ConfigureAwait(false);

            cancellationToken.ThrowIfCancellationRequested();

            // All LoadEventFired subscriptions on the session are removed, not only this handler.
            // This step and the disable below run only after an uncancelled wait.
            this.Session.ClearSubscriptions<MasterDevs.ChromeDevTools.Protocol.Chrome.Page.LoadEventFiredEvent>();

            // Page events are turned off again once the load has been observed.
            _ = await this.Session.SendAsync(new MasterDevs.ChromeDevTools.Protocol.Chrome.Page.DisableCommand(), cancellationToken).ConfigureAwait(false) as CommandResponse<MasterDevs.ChromeDevTools.Protocol.Chrome.Page.DisableCommandResponse>;
        }

        /// <inheritdoc/>
        public async Task<Dalrilor.Runtime.Node> ResolveNode(long elementId, CancellationToken cancellationToken)
        {
            this.EnsureValid();

            // Converts a DOM node id into a runtime object. Its ObjectId can then be used with
            // CallFunctionOn or GetProperties.
            var response = await this.Session.SendAsync(
                new ResolveNodeCommand()
                {
                    NodeId = elementId
                },
                cancellationToken).ConfigureAwait(false) as CommandResponse<ResolveNodeCommandResponse>;

            return new Dalrilor.Runtime.Node()
            {
                ObjectId = response.Result.Object.ObjectId,
                Type = response.Result.Object.Type,
                SubType = response.Result.Object.Subtype,
                ClassName = response.Result.Object.ClassName
            };
        }

        /// <summary>
        /// Overrides the Device Orientation.
        /// </summary>
        /// <param name="alpha">Mock alpha.</param>
        /// <param name="beta">Mock beta.</param>
        /// <param name="gamma">Mock gamma.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> for the command.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public async Task SetDeviceOrientation(double alpha, double beta, double gamma, CancellationToken cancellationToken)
        {
            // The override stays in effect until ClearDeviceOrientation is called. Neither of
            // these two methods calls EnsureValid.
            _ = await this.Session.SendAsync(new MasterDevs.ChromeDevTools.Protocol.Chrome.DeviceOrientation.SetDeviceOrientationOverrideCommand()
            {
                Alpha = alpha,
                Beta = beta,
                Gamma = gamma
            }, cancellationToken).ConfigureAwait(false) as CommandResponse<MasterDevs.ChromeDevTools.Protocol.Chrome.DeviceOrientation.SetDeviceOrientationOverrideCommandResponse>;
        }

        /// <summary>
        /// Clears the overridden device orientation.
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken" /> for the command.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public async Task ClearDeviceOrientation(CancellationToken cancellationToken)
        {
            _ = await this.Session.SendAsync(new MasterDevs.ChromeDevTools.Protocol.Chrome.DeviceOrientation.ClearDeviceOrientationOverrideCommand(), cancellationToken).ConfigureAwait(false) as CommandResponse<MasterDevs.ChromeDevTools.Protocol.Chrome.DeviceOrientation.ClearDeviceOrientationOverrideCommandResponse>;
        }

        /// <inheritdoc/>
        public async Task<IReadOnlyCollection<string>> GetWindowHandles()
        {
            this.EnsureValid();

            // The session ids are returned as a read-only collection, so callers cannot change the
            // list.
            return new System.Collections.ObjectModel.ReadOnlyCollection<string>(await this.Session.GetSessions().ConfigureAwait(false));
        }

        /// <inheritdoc/>
        public async Task CloseSession()
        {
            // No EnsureValid here; a null Session throws NullReferenceException directly.
            await this.Session.CloseSession().ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // The client owns the session, so disposing the client closes that connection for any
            // other users of the same session.
            this.Session.Dispose();
        }

        /// <summary>
        /// Checks the validity of the current instance. If this instance is invalid,
        /// throws an exception.
        /// </summary>
        protected void EnsureValid()
        {
            // The explicit NullReferenceException carries the property name "Session" as its
            // message, which makes it easy to tell apart from a null dereference elsewhere.
            if (this.Session == null)
            {
                throw new NullReferenceException(nameof(this.Session));
            }
        }
    }
}
