using Bismuth.Framework.Content;
using Bismuth.Framework.Input;
using Bismuth.Framework.Scenes;
using Microsoft.Xna.Framework;

namespace Bismuth.Framework
{
    /// <summary>
    /// Base game: owns the graphics device manager, the content manager (root "Content"), the
    /// resolution manager and the scenes. Update reads the input and updates the scenes; Draw
    /// draws them into the display viewport.
    /// </summary>
    public class BismuthGame : Game
    {
        private readonly GraphicsDeviceManager _graphics;

        public ContentManager ContentManager { get; private set; }
        public ResolutionManager ResolutionManager { get; private set; }
        public SceneManager SceneManager { get; private set; }

        public BismuthGame()
        {
            _graphics = new GraphicsDeviceManager(this);
            ContentManager = new ContentManager(Services, "Content");
            Content = ContentManager;
            ResolutionManager = new ResolutionManager(_graphics);
            SceneManager = new SceneManager();
            Window.KeyDown += (sender, e) => InputState.KeyPressed(e.Key);
        }

        protected override void Update(GameTime gameTime)
        {
            InputState.Update();
            SceneManager.Update(gameTime);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Viewport = ResolutionManager.DisplayViewport;
            SceneManager.Draw(gameTime);
            base.Draw(gameTime);
        }
    }
}
