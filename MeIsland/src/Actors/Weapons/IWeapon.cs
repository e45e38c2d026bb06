namespace MeIsland.Actors.Weapons
{
    using Bismuth.Framework.Net;
    using Bismuth.Framework.SceneGraph;
    using MeIsland.Input;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Sent as a byte, so existing values must keep their order.
    /// </summary>
    public enum WeaponType : byte
    {
        None,
        Club,
        AutoChargeClub,
        Hammer,
        Boomerang,
    }

    /// <summary>
    /// Represents a weapon, such as the Club or the Hammer
    /// </summary>
    public interface IWeapon : INode
    {
        /// <summary>
        /// Bound to a player when it is held
        /// </summary>
        void Bind(Caveman owner);

        /// <summary>
        /// Requests that a weapon be added to the scene
        /// </summary>
        void Add();

        /// <summary>
        /// Requests that a weapon be removed from the scene
        /// </summary>
        void Remove();

        /// <summary>
        /// Resets the state of the weapon to the start
        /// </summary>
        void Reset();

        /// <summary>
        /// Gets input from the player's input
        /// </summary>
        /// <param name="input">The player's input</param>
        void UpdateInput(PlayerInput input);

        /// <summary>
        /// Run the update code for this weapon's attack
        /// </summary>
        void UpdateAttack(GameTime gameTime);

        /// <summary>
        /// Stops the current attack part-way through.
        /// </summary>
        void Interrupt();

        /// <summary>
        /// Writes out this weapon's current state
        /// </summary>
        void WriteUpdate(OutgoingMessage om);

        /// <summary>
        /// Reads a message for this weapon's current state
        /// </summary>
        void ReadUpdate(IncomingMessage im);
    }

    /// <summary>
    /// Attack phases for a bone weapon.
    /// </summary>
    public enum BoneState
    {
        None,
        Swing,
    }

    /// <summary>
    /// Throw cycle of a boomerang, from charge to catch.
    /// </summary>
    public enum BoomerangHandState
    {
        None,
        Charge,
        Throw,
        EmptyHanded,
        Catch,
    }
}
