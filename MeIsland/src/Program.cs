/*
 * Entry point: constructs the game, runs it and disposes it on exit.
 */
namespace MeIsland
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            using (var game = new MainGame()) game.Run();
        }
    }
}
