/*
 * Groups the action bindings used to navigate menus: four directions, confirm and back.
 */
namespace MeIsland.Input
{
    public class MenuInput
    {
        public ActionInput Up { get; set; }
        public ActionInput Down { get; set; }

        public ActionInput Left { get; set; }
        public ActionInput Right { get; set; }

        public ActionInput Enter { get; set; }
        public ActionInput Back { get; set; }
    }
}
