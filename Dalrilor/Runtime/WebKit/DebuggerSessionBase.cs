/*
 * Base for WebKit debugger sessions built on the ChromeDevTools types. It builds command, response
 * and event factories around a method type map for the given alias, and derived classes supply the
 * transport through Connect, SendCommandAsync and ReadEventAsync. Each send checks disposal, then
 * the connection, before a command is created and handed to the transport. The TryGet helpers
 * parse raw messages, and HandleEvent dispatches parsed events to the handlers that Subscribe
 * registered.
 */
using MasterDevs.ChromeDevTools;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Runtime.WebKit
{
    public abstract class DebuggerSessionBase : IDebuggerSession
    {
        /// <summary>
        /// Maps a type's full name to the handlers subscribed for it; each handler is wrapped to
        /// take object, so one bag type can hold handlers for any T.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConcurrentBag<Action<object>>> handlers
            = new ConcurrentDictionary<string, ConcurrentBag<Action<object>>>();
        private readonly ICommandFactory commandFactory;
        private readonly IEventFactory eventFactory;
        private readonly ICommandResponseFactory responseFactory;

        protected DebuggerSessionBase(string alias)
        {
            // The response and event factories share this one map, so both resolve methods for the
            // same alias.
            IMethodTypeMap methodTypeMap = new MethodTypeMap(alias);
            this.commandFactory = new CommandFactory();
            this.responseFactory = new CommandResponseFactory(methodTypeMap, this.commandFactory);
            this.eventFactory = new EventFactory(methodTypeMap);
        }

        public abstract Task Connect(CancellationToken cancellationToken);

        public virtual Task Connect(string sessionId, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public virtual Task<string[]> GetSessions()
        {
            throw new NotImplementedException();
        }

        public virtual Task CloseSession()
        {
            throw new NotImplementedException();
        }

        public virtual bool Connected { get; protected set; } = false;

        protected bool Disposed { get; set; }

        public async Task<ICommandResponse> SendAsync<T>(CancellationToken cancellationToken)
        {
            // Disposal is checked before the connection, so a disposed session throws
            // ObjectDisposedException rather than the not-connected error.
            this.EnsureNotDisposed();
            await EnsureConnected(cancellationToken).ConfigureAwait(false);
            Command command = this.commandFactory.Create<T>();
            return await SendCommandAsync(command, cancellationToken).ConfigureAwait(false);
        }

        public async Task<ICommandResponse> SendAsync<T>(T parameter, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();
            await this.EnsureConnected(cancellationToken).ConfigureAwait(false);
            var command = this.commandFactory.Create(parameter);
            return await this.SendCommandAsync(command, cancellationToken).ConfigureAwait(false);
        }

        public abstract Task<Event<T>> ReadEventAsync<T>(CancellationToken cancellationToken);

        public abstract void Dispose();

        protected abstract Task<ICommandResponse> SendCommandAsync(Command command, CancellationToken cancellationToken);

        public void Subscribe<T>(Action<T> handler) where T : class
        {
            var type = typeof(T);
            Action<object> handlerForBag = (obj) => handler((T)obj);
            // The first subscription for a type creates its bag and later ones add to it, so
            // subscribing the same handler twice makes it run twice per event.
            this.handlers.AddOrUpdate(type.FullName, m => new ConcurrentBag<Action<object>> { handlerForBag },
            (m, currentBag) =>
            {
                currentBag.Add(handlerForBag);
                return currentBag;
            });
        }

        public void ClearSubscriptions<T>() where T : class
        {
            ConcurrentBag<Action<object>> bag;
            // Drops every handler for T at once; a type with no handlers is left unchanged.
            this.handlers.TryRemove(typeof(T).FullName, out bag);
        }

        protected virtual Task EnsureConnected(CancellationToken cancellationToken)
        {
            if (!this.Connected)
            {
                throw new InvalidOperationException("You must first connect to the WebKit debugger before you can send commands or receive events.");
            }

            return Task.CompletedTask;
        }

        protected void EnsureNotDisposed()
        {
            if (this.Disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }
        }

        protected virtual void HandleEvent(IEvent @event)
        {
            if (@event == null)
                return;
            // The key is the event type's first generic argument, for example T for Event<T>,
            // which matches the key Subscribe stored; non-generic events are ignored.
            var type = @event.GetType().GetTypeInfo().GetGenericArguments().FirstOrDefault();
            if (type == null)
                return;
            var typeName = type.FullName;
            ConcurrentBag<Action<object>> bag = null;
            if (this.handlers.TryGetValue(typeName, out bag))
            {
                // Iterates over a snapshot, so handlers added during dispatch don't affect this
                // pass.
                foreach (var handler in bag.ToArray())
                {
                    this.ExecuteHandler(handler, @event);
                }
            }
        }

        protected bool TryGetCommandResponse(byte[] data, out ICommandResponse response)
        {
            // The out value is whatever the factory returned; false means it produced null.
            response = this.responseFactory.Create(data);
            return response != null;
        }

        protected bool TryGetCommandResponse(string message, out ICommandResponse response)
        {
            response = this.responseFactory.Create(message);
            return response != null;
        }

        protected bool TryGetEvent(byte[] data, out IEvent @event)
        {
            @event = this.eventFactory.Create(data);
            return @event != null;
        }

        protected bool TryGetEvent(string message, out IEvent @event)
        {
            @event = this.eventFactory.Create(message);
            return @event != null;
        }

        private void ExecuteHandler(Action<object> handler, dynamic @event)
        {
            // Event<> instances hand their Params to handlers, matching the cast to T in
            // Subscribe; other events are passed whole. The dynamic parameter lets Params be read
            // without knowing T.
            if (@event.GetType().GetGenericTypeDefinition() == typeof(Event<>))
            {
                handler(@event.Params);
            }
            else
            {
                handler(@event);
            }
        }
    }
}
