namespace Dalrilor.Runtime
{
    /// <summary>
    /// Represents a node in the Android UI Hierarchy.
    /// </summary>
    public class Node
    {
        /// <summary>
        /// Gets or sets the identifier of the UI element.
        /// </summary>
        public string ObjectId { get; set; }

        /// <summary>
        /// Gets or sets the type of the element, as defined in https://developer.android.com/reference/android/widget/package-summary.html.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the sub type of the element.
        /// </summary>
        public string SubType { get; set; }

        /// <summary>
        /// Gets or sets the class name, for instance 'android.view.ViewGroup'.
        /// </summary>
        public string ClassName { get; set; }
    }
}
