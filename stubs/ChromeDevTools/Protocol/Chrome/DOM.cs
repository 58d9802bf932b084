// Stand-in for MasterDevs.ChromeDevTools (not served by NuGet here): the DOM-domain commands the
// project sends and the results it reads. Written from the project's callers only.
using MasterDevs.ChromeDevTools.Protocol.Chrome.Runtime;

namespace MasterDevs.ChromeDevTools.Protocol.Chrome.DOM
{
    /// <summary>
    /// A node of the page's DOM tree.
    /// </summary>
    public class Node
    {
        public long NodeId { get; set; }

        public long NodeType { get; set; }

        public string NodeName { get; set; }

        public Node[] Children { get; set; }
    }

    /// <summary>
    /// Gets the root of the document.
    /// </summary>
    [Command("DOM.getDocument")]
    public class GetDocumentCommand
    {
    }

    [CommandResponse("DOM.getDocument")]
    public class GetDocumentCommandResponse
    {
        public Node Root { get; set; }
    }

    /// <summary>
    /// Searches the document for a CSS selector, XPath or text.
    /// </summary>
    [Command("DOM.performSearch")]
    public class PerformSearchCommand
    {
        public string Query { get; set; }
    }

    [CommandResponse("DOM.performSearch")]
    public class PerformSearchCommandResponse
    {
        public string SearchId { get; set; }

        public long ResultCount { get; set; }
    }

    /// <summary>
    /// Gets the node ids of the matches from <see cref="FromIndex"/> up to, not including,
    /// <see cref="ToIndex"/>.
    /// </summary>
    [Command("DOM.getSearchResults")]
    public class GetSearchResultsCommand
    {
        public string SearchId { get; set; }

        public long FromIndex { get; set; }

        public long ToIndex { get; set; }
    }

    [CommandResponse("DOM.getSearchResults")]
    public class GetSearchResultsCommandResponse
    {
        public long[] NodeIds { get; set; }
    }

    /// <summary>
    /// Releases the results of a search.
    /// </summary>
    [Command("DOM.discardSearchResults")]
    public class DiscardSearchResultsCommand
    {
        public string SearchId { get; set; }
    }

    /// <summary>
    /// Gets the markup of a node.
    /// </summary>
    [Command("DOM.getOuterHTML")]
    public class GetOuterHTMLCommand
    {
        public long NodeId { get; set; }
    }

    [CommandResponse("DOM.getOuterHTML")]
    public class GetOuterHTMLCommandResponse
    {
        public string OuterHTML { get; set; }
    }

    /// <summary>
    /// Gets a script object for a node.
    /// </summary>
    [Command("DOM.resolveNode")]
    public class ResolveNodeCommand
    {
        public long NodeId { get; set; }
    }

    [CommandResponse("DOM.resolveNode")]
    public class ResolveNodeCommandResponse
    {
        public RemoteObject Object { get; set; }
    }
}
