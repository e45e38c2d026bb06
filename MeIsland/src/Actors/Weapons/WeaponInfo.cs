/*
 * Wraps a numeric weapon id. ToString gives the display names for ids 1 to 4 and throws
 * NotSupportedException for any other id.
 */
using System;

namespace MeIsland.Actors.Weapons
{
    public struct WeaponInfo
    {
        public readonly int Id;

        public WeaponInfo(int id)
        {
            Id = id;
        }

        public override string ToString()
        {
            switch(Id)
            {
                case 1: return "Club";
                case 2: return "Auto Club";
                case 3: return "Hammer";
                case 4: return "Boomerang";

                default: throw new NotSupportedException(String.Format("Weapon ID '{0}' is not supported", Id));
            }
            
        }
    }
}
