namespace Dalrilor.Devices.iOS.Managed.LockdownMessages
{
    /// <summary>
    /// A reply of lockdownd which carries a value, such as the reply to <c>GetValue</c>.
    /// </summary>
    public class LockdownResponse<T> : LockdownResponse
    {
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public T Value { get; set; }
    }
}
