using System;
using System.Buffers.Binary;
using System.Text;

namespace Dalrilor.Devices.Android.ScrCpy
{
    /// <summary>
    /// Injects an Android key event: type, action, key code and meta state, big-endian.
    /// </summary>
    public class InjectKeycodeMessage : IControlMessage
    {
        /// <inheritdoc/>
        public ControlMessageType Type { get; set; } = ControlMessageType.INJECT_KEYCODE;

        /// <summary>
        /// Gets or sets the action: 0 for down, 1 for up.
        /// </summary>
        public byte Action { get; set; }

        /// <summary>
        /// Gets or sets the Android key code.
        /// </summary>
        public int KeyCode { get; set; }

        /// <summary>
        /// Gets or sets the Android meta state (shift, ctrl, ...).
        /// </summary>
        public int MetaState { get; set; }

        /// <inheritdoc/>
        public byte[] Serialize()
        {
            byte[] data = new byte[10];
            data[0] = (byte)this.Type;
            data[1] = this.Action;
            BinaryPrimitives.WriteInt32BigEndian(data.AsSpan(2), this.KeyCode);
            BinaryPrimitives.WriteInt32BigEndian(data.AsSpan(6), this.MetaState);
            return data;
        }
    }

    /// <summary>
    /// Injects text: type, a big-endian 16-bit length and the UTF-8 bytes.
    /// </summary>
    public class InjectTextMessage : IControlMessage
    {
        /// <inheritdoc/>
        public ControlMessageType Type { get; set; } = ControlMessageType.INJECT_TEXT;

        /// <summary>
        /// Gets or sets the text to type.
        /// </summary>
        public string Text { get; set; }

        /// <inheritdoc/>
        public byte[] Serialize()
        {
            byte[] text = Encoding.UTF8.GetBytes(this.Text ?? string.Empty);
            byte[] data = new byte[3 + text.Length];
            data[0] = (byte)this.Type;
            BinaryPrimitives.WriteUInt16BigEndian(data.AsSpan(1), (ushort)text.Length);
            text.CopyTo(data, 3);
            return data;
        }
    }

    /// <summary>
    /// Injects a touch event: type, action, pointer id, position and screen size, pressure and
    /// buttons, big-endian.
    /// </summary>
    public class InjectTouchEventMessage : IControlMessage
    {
        /// <inheritdoc/>
        public ControlMessageType Type { get; set; } = ControlMessageType.INJECT_TOUCH_EVENT;

        /// <summary>
        /// Gets or sets the Android motion event action: 0 down, 1 up, 2 move.
        /// </summary>
        public byte Action { get; set; }

        /// <summary>
        /// Gets or sets the id of the pointer (the contact).
        /// </summary>
        public long PointerId { get; set; }

        /// <summary>
        /// Gets or sets the horizontal position.
        /// </summary>
        public int X { get; set; }

        /// <summary>
        /// Gets or sets the vertical position.
        /// </summary>
        public int Y { get; set; }

        /// <summary>
        /// Gets or sets the width of the screen the position is relative to.
        /// </summary>
        public ushort ScreenWidth { get; set; }

        /// <summary>
        /// Gets or sets the height of the screen the position is relative to.
        /// </summary>
        public ushort ScreenHeight { get; set; }

        /// <summary>
        /// Gets or sets the pressure, from 0 to 0xFFFF (1.0).
        /// </summary>
        public ushort Pressure { get; set; }

        /// <inheritdoc/>
        public byte[] Serialize()
        {
            byte[] data = new byte[28];
            data[0] = (byte)this.Type;
            data[1] = this.Action;
            BinaryPrimitives.WriteInt64BigEndian(data.AsSpan(2), this.PointerId);
            BinaryPrimitives.WriteInt32BigEndian(data.AsSpan(10), this.X);
            BinaryPrimitives.WriteInt32BigEndian(data.AsSpan(14), this.Y);
            BinaryPrimitives.WriteUInt16BigEndian(data.AsSpan(18), this.ScreenWidth);
            BinaryPrimitives.WriteUInt16BigEndian(data.AsSpan(20), this.ScreenHeight);
            BinaryPrimitives.WriteUInt16BigEndian(data.AsSpan(22), this.Pressure);

            // No mouse buttons: the last four bytes stay 0.
            return data;
        }
    }
}
