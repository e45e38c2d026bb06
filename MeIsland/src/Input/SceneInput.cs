/*
 * Bindings for leaving the scene and pausing it.
 */
namespace MeIsland.Input
{
    public class SceneInput
    {
        public ActionInput Quit { get; set; }
        public ActionInput Pause { get; set; }
    }
}
