using System;
using MeIsland.Scenes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MeIsland.Tests
{
    /// <summary>
    /// Runs the real game, created as Program creates it, frame by frame (needs a display: Xvfb here).
    /// </summary>
    public class GameTests
    {
        private static void RunUntil(MainGame game, Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
                game.RunOneFrame();
            Assert.True(condition());
        }

        [Fact]
        public void StartShowsIntroThenTitle()
        {
            using (var game = new MainGame())
            {
                game.RunOneFrame();
                Assert.IsType<IntroScene>(game.SceneManager.CurrentScene);
                RunUntil(game, () => game.SceneManager.CurrentScene is TitleScene, 600);
            }
        }
    }
}
