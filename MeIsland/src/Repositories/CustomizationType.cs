/*
 * Five appearance parts, numbered 0 (Hair) through 4 (Helmet).
 */
namespace MeIsland.Repositories
{
    public enum CustomizationType
    {
        Hair,
        Nose,
        Beard,
        Clothes,
        Helmet
    }
}
