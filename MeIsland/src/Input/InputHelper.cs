/*
 * Packs six of a player's action states into a network message and unpacks them into another
 * player's actions.
 */
using Bismuth.Framework.Net;

namespace MeIsland.Input
{
    public static class InputHelper
    {
        public static void Write(this OutgoingMessage message, PlayerInput playerInput)
        {
            message.Write(playerInput.FireA.IsPressed);
            message.Write(playerInput.Jump.IsPressed);
            message.Write(playerInput.Stomp.IsPressed);
            message.Write(playerInput.Up.IsPressed);
            message.Write(playerInput.Left.IsPressed);
            message.Write(playerInput.Right.IsPressed);
        }

        /// <summary>
        /// Reads must follow the write order: FireA, Jump, Stomp, Up, Left, Right. FireB and Down
        /// are not sent. Only actions built in network mode report the values read here.
        /// </summary>
        public static void Read(this IncomingMessage message, PlayerInput playerInput)
        {
            playerInput.FireA.UpdateNetworkState(message.ReadBoolean());
            playerInput.Jump.UpdateNetworkState(message.ReadBoolean());
            playerInput.Stomp.UpdateNetworkState(message.ReadBoolean());
            playerInput.Up.UpdateNetworkState(message.ReadBoolean());
            playerInput.Left.UpdateNetworkState(message.ReadBoolean());
            playerInput.Right.UpdateNetworkState(message.ReadBoolean());
        }
    }
}
