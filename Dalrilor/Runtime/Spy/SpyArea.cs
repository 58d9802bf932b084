namespace Dalrilor.Runtime.Spy
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Represents a clickable area that Dalrilor Spy can detect.
    /// </summary>
    public class SpyArea : IEnumerable<SpyArea>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SpyArea"/> class.
        /// </summary>
        public SpyArea()
        {
            // Children is never null, because only the constructor assigns it.
            this.Children = new List<SpyArea>();
        }

        /// <summary>
        /// Gets or sets the parent widget.
        /// </summary>
        public SpyArea Parent { get; set; }

        /// <summary>
        /// Gets the top-level UI element in this UI tree.
        /// </summary>
        public SpyArea TopLevelArea
        {
            get
            {
                // Follows parent links upward, so a parent chain that loops back would never end.
                if (this.Parent != null)
                {
                    return this.Parent.TopLevelArea;
                }
                else
                {
                    return this;
                }
            }
        }

        /// <summary>
        /// Gets the child widgets.
        /// </summary>
        public List<SpyArea> Children { get; private set; }

        /// <summary>
        /// Gets or sets the <see cref="IWidget"/> which represents the on-screen control.
        /// </summary>
        public IWidget Widget { get; set; }

        /// <summary>
        /// Gets the enumerator to enumerate all <see cref="SpyArea"/> objects in the UI hierarchy.
        /// </summary>
        /// <returns>The enumerator to enumerate all <see cref="SpyArea"/> objects in the UI hierarchy.</returns>
        public IEnumerator GetEnumerator()
        {
            // Goes through the generic implementation so both enumerators yield the same sequence.
            return ((IEnumerable<SpyArea>)this).GetEnumerator();
        }

        /// <summary>
        /// Gets the enumerator to enumerate all <see cref="SpyArea"/> objects in the UI hierarchy.
        /// </summary>
        /// <returns>The enumerator to enumerate all <see cref="SpyArea"/> objects in the UI hierarchy.</returns>
        IEnumerator<SpyArea> IEnumerable<SpyArea>.GetEnumerator()
        {
            // Pre-order, depth-first: this area first, then each child's whole subtree in list
            // order. An area reachable through two parents is yielded twice.
            yield return this;

            foreach (SpyArea childArea in this.Children)
            {
                // Nested iterators mean each item passes up through every ancestor's loop, so cost
                // grows with depth.
                foreach (SpyArea child in childArea)
                {
                    yield return child;
                }
            }
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as SpyArea);
        }

        /// <summary>
        /// Determines whether the current <see cref="SpyArea"/> is equal to another <see cref="SpyArea"/>.
        /// </summary>
        /// <param name="area">
        /// The <see cref="SpyArea"/> to compare.
        /// </param>
        /// <returns>
        /// <c>true</c> if the two <see cref="SpyArea"/> objects are equal; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(SpyArea area)
        {
            // Areas without a widget are never equal to anything, not even themselves. Equality
            // ignores parent and children.
            return area != null
                && area.Widget != null
                && this.Widget != null
                && this.Widget.Equals(area.Widget);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            if (this.Widget != null)
            {
                return this.Widget.GetHashCode();
            }

            // Falls back to the reference hash, which matches Equals treating widget-less areas as
            // unequal.
            return base.GetHashCode();
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return this.ToString(false);
        }

        /// <summary>
        /// Returns a string representation for the current <see cref="SpyArea"/>.
        /// </summary>
        /// <param name="recursive">
        /// A value indicating whether to include the child <see cref="SpyArea"/> in the
        /// string representation.
        /// </param>
        /// <returns>
        /// A string representation for the current <see cref="SpyArea"/>.
        /// </returns>
        public string ToString(bool recursive)
        {
            StringBuilder builder = new StringBuilder();
            this.ToString(builder, 0, recursive);
            return builder.ToString();
        }

        /// <summary>
        /// Writes a string representation for the current <see cref="SpyArea"/>.
        /// </summary>
        /// <param name="builder">
        /// A <see cref="StringBuilder"/> representing the string.
        /// </param>
        /// <param name="indent">
        /// The current indent level.
        /// </param>
        /// <param name="recursive">
        /// A value indicating whether to include the child <see cref="SpyArea"/> in the
        /// string representation.
        /// </param>
        private void ToString(StringBuilder builder, int indent, bool recursive)
        {
            builder.Append(' ', 2 * indent);
            // Widget must be set on this area and, when recursive, on every child.
            builder.Append(this.Widget.ClassName);

            if (!string.IsNullOrEmpty(this.Widget.Id))
            {
                // Pads so the id starts at column 125 whatever the depth. For example, indent 2
                // and a 10-character class name give 125 - 4 - 10 = 111 spaces. Names that reach
                // or pass the column still get one separating space.
                builder.Append(' ', Math.Max(1, 125 - (2 * indent) - this.Widget.ClassName.Length));
                builder.Append(this.Widget.Id);
            }

            builder.AppendLine();

            if (recursive)
            {
                foreach (SpyArea child in this.Children)
                {
                    child.ToString(builder, indent + 1, recursive);
                }
            }
        }
    }
}
