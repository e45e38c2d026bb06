/*
 * Process-wide counter: the first call returns 1 and each later call returns one more.
 */
namespace MeIsland.Net
{
    public static class ScoreVersionHelper
    {
        private static int _scoreVersion;

        public static int GetNext()
        {
            _scoreVersion++;
            return _scoreVersion;
        }
    }
}
