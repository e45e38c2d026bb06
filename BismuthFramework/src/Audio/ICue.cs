namespace Bismuth.Framework.Audio
{
    /// <summary>
    /// A sound that can be started and stopped.
    /// </summary>
    public interface ICue
    {
        void Play();
        void Stop();
    }
}
