namespace Bismuth.Framework.Content
{
    /// <summary>
    /// Loads named assets from the content folder.
    /// </summary>
    public interface IContentManager
    {
        T Load<T>(string assetName);

        /// <summary>
        /// With unique = true, returns a fresh instance instead of the shared cached one.
        /// </summary>
        T Load<T>(string assetName, bool unique);
    }
}
