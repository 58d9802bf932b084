using System;
using System.IO;
using Dalrilor.Common.IO;

namespace Dalrilor.Common.Zip
{
    /// <summary>
    /// Represents a <see cref="Stream"/> which is backed on disk.
    /// </summary>
    internal class TemporaryStream : FileStream
    {
        /// <summary>
        /// Once set, the lock makes CanWrite report false for the rest of the stream's life.
        /// </summary>
        private bool locked;

        /// <summary>
        /// Initializes a new instance of the <see cref="TemporaryStream"/> class.
        /// </summary>
        /// <param name="writable">
        /// Whether the underlying contents of this stream can be written to.
        /// </param>
        public TemporaryStream(bool writable)
            : this(new TempFile(), writable)
        {
        }

        /// <summary>
        /// The temporary file is opened read-write even when not writable; writes are only refused
        /// through CanWrite after MakeReadOnly.
        /// </summary>
        private TemporaryStream(TempFile tempFile, bool writable)
            : base(tempFile.FileName, FileMode.Open, FileAccess.ReadWrite)
        {
            this.TempFile = tempFile;
            this.Writable = writable;
        }

        /// <summary>
        /// Gets a value indicating whether to allow writing to this stream.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can write; otherwise, <c>false</c>.
        /// </value>
        public override bool CanWrite
        {
            get
            {
                if (this.locked)
                {
                    return false;
                }

                return base.CanWrite;
            }
        }

        /// <summary>
        /// Gets the backing <see cref="TempFile"/>.
        /// </summary>
        /// <value>
        /// The resource.
        /// </value>
        public TempFile TempFile { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the underlying contents of this
        /// stream can be written to.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is writable; otherwise, <c>false</c>.
        /// </value>
        protected bool Writable { get; private set; }

        /// <summary>
        /// Prevents further writes to the <see cref="TemporaryStream"/>.
        /// </summary>
        public void MakeReadOnly()
        {
            // Only streams constructed as non-writable can be locked; a writable stream throws
            // here.
            if (!this.Writable)
            {
                this.locked = true;
            }
            else
            {
                throw new InvalidOperationException("You can only make a file read only if the writable flag in the constructor was set to false.");
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // The temporary file is disposed after the file handle is closed, so any cleanup of it
            // runs once the handle is released.
            base.Dispose(disposing);

            if (this.TempFile != null)
            {
                this.TempFile.Dispose();
                this.TempFile = null;
            }
        }
    }
}
