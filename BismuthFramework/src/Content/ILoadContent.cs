namespace Bismuth.Framework.Content
{
    /// <summary>
    /// Implemented by loaded objects that fetch further content after they are read.
    /// </summary>
    public interface ILoadContent
    {
        void LoadContent(IContentManager contentManager);
    }
}
