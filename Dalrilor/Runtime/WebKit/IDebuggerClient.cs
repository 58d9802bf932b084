/*
 * Declares a disposable client for a WebKit debugger. It exposes its IDebuggerSession and
 * asynchronous page operations: element lookup by id, attributes, properties, outer HTML, function
 * calls on objects, reload, navigation, clicks, flicks, key events and device orientation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Runtime.WebKit
{
    public interface IDebuggerClient : IDisposable
    {
        IDebuggerSession Session { get; }

        bool CanDispatchKeyEvent { get; }
        Task<long> GetDocumentNodeId(CancellationToken cancellationToken);
        /// <summary>
        /// GetWindowHandles and CloseSession are the only methods here that take no
        /// CancellationToken.
        /// </summary>
        Task<IReadOnlyCollection<string>> GetWindowHandles();
        Task<string> GetOuterHtml(long elementId, CancellationToken cancellationToken);
        Task<long[]> GetElements(string query, CancellationToken cancellationToken);
        Task Reload(bool ignoreCache, CancellationToken cancellationToken);
        Task CloseSession();
        Task<Dictionary<string, string>> GetAttributes(long elementId, CancellationToken cancellationToken);
        /// <summary>
        /// The element methods address elements by long ids, but this method and CallFunctionOn
        /// address objects by a string id.
        /// </summary>
        Task<Dictionary<string, string>> GetProperties(string objectId, CancellationToken cancellationToken);
        Task Click(int x, int y, CancellationToken cancellationToken);
        Task<Node> ResolveNode(long elementId, CancellationToken cancellationToken);
        Task<object> CallFunctionOn(string objectId, string function, bool returnByValue,
            IEnumerable<object> arguments, CancellationToken cancellationToken);

        Task Navigate(string url, CancellationToken cancellationToken);

        Task DispatchKeyEvent(char key, CancellationToken cancellationToken);
        /// <summary>
        /// Flick takes a starting coordinate and an offset for each axis plus a speed, rather than
        /// a start point and an end point.
        /// </summary>
        Task Flick(int xCoordinate, int xOffset, int yCoordinate, int yOffset, int speed,
            CancellationToken cancellationToken);
        
        Task SetDeviceOrientation(double alpha, double beta, double gamma, CancellationToken cancellationToken);

        Task ClearDeviceOrientation(CancellationToken cancellationToken);
    }
}
