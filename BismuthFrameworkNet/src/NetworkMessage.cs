namespace Bismuth.Framework.Net
{
    /// <summary>
    /// The bytes of one message; on the wire a message is a 2-byte length and then these bytes.
    /// </summary>
    public abstract class NetworkMessage
    {
        protected byte[] _data = new byte[64];

        internal int Length { get; set; }

        internal virtual void Reset()
        {
            Length = 0;
        }
    }
}
