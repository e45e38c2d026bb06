/*
 * Groups the eight gameplay actions of one player and offers ways to build them: an unbound
 * instance, a network-backed one for a remote player, a four-player array loaded from the content
 * XML file, and a hard-coded default array that Save writes out. ResetNetworkState forwards to
 * every action, so each of the eight must be non-null when it is called.
 */
using Bismuth.Framework.Xml;

using Microsoft.Xna.Framework.Input;

namespace MeIsland.Input
{
    public class PlayerInput
    {
        public ActionInput FireA { get; set; }
        public ActionInput FireB { get; set; }
        public ActionInput Jump { get; set; }
        public ActionInput Stomp { get; set; }
        public ActionInput Up { get; set; }
        public ActionInput Down { get; set; }
        public ActionInput Left { get; set; }
        public ActionInput Right { get; set; }

        /// <summary>
        /// One shared instance whose actions have no bindings and are not in network mode, so every
        /// IsPressed and IsPressedOnce is false. Its properties are settable, so a change made
        /// through it reaches every holder.
        /// </summary>
        public static readonly PlayerInput Empty = new PlayerInput
        {
            FireA = new ActionInput(),
            FireB = new ActionInput(),
            Jump = new ActionInput(),
            Stomp = new ActionInput(),
            Up = new ActionInput(),
            Down = new ActionInput(),
            Left = new ActionInput(),
            Right = new ActionInput()
        };

        /// <summary>
        /// Every action is built in network mode, so its state comes only from UpdateNetworkState,
        /// for example as fed by InputHelper.Read.
        /// </summary>
        public static PlayerInput CreateRemote()
        {
            return new PlayerInput
            {
                FireA = new ActionInput(true),
                FireB = new ActionInput(true),
                Jump = new ActionInput(true),
                Stomp = new ActionInput(true),
                Up = new ActionInput(true),
                Down = new ActionInput(true),
                Left = new ActionInput(true),
                Right = new ActionInput(true)
            };
        }

        /// <summary>
        /// Advances each network action's previous value and clears its pressed-once latch. Local
        /// actions run the same code but never read these fields.
        /// </summary>
        public void ResetNetworkState()
        {
            FireA.ResetNetworkState();
            FireB.ResetNetworkState();
            Jump.ResetNetworkState();
            Stomp.ResetNetworkState();
            Up.ResetNetworkState();
            Down.ResetNetworkState();
            Left.ResetNetworkState();
            Right.ResetNetworkState();
        }

        /// <summary>
        /// Returns whatever array the XML file holds, so the number of players and any unset
        /// actions follow that file rather than CreateDefault.
        /// </summary>
        public static PlayerInput[] Load()
        {
            var serializer = new XmlSerializer<PlayerInput[]>();
            return serializer.Load(FileHelper.CleanPath(@"Content\Input\PlayerInputs.xml"));
        }

        public static void Save()
        {
            // Writes the defaults from CreateDefault, not any bindings loaded or changed at run
            // time.
            var serializer = new XmlSerializer<PlayerInput[]>();
            serializer.Save(@"C:\Test\PlayerInputs.xml", CreateDefault());
        }

        /// <summary>
        /// Players one and two get keyboard keys plus their own gamepad, and players three and four
        /// get only a gamepad. Each player's buttons sit in the GamePad slot matching its index, so
        /// player three reacts only to pad three. FireB and Down are left null.
        /// </summary>
        public static PlayerInput[] CreateDefault()
        {
            return new[]
            {
                new PlayerInput
                {
                    // In every default player, Jump and Stomp both use button A, and Up uses the
                    // same key as Jump, so one press can drive two actions at once.
                    FireA = new ActionInput
                    {
                        Keyboard = new[] {Keys.Space},
                        GamePad1 = new[] {Buttons.X, Buttons.RightTrigger}
                    },
                    Jump = new ActionInput
                    {
                        Keyboard = new[] {Keys.Up},
                        GamePad1 = new[] {Buttons.A}
                    },
                    Stomp = new ActionInput
                    {
                        Keyboard = new[] {Keys.Down},
                        GamePad1 = new[] {Buttons.A}
                    },
                    Up = new ActionInput
                    {
                        Keyboard = new[] {Keys.Up},
                        GamePad1 = new[] {Buttons.Y, Buttons.RightShoulder}
                    },
                    Left = new ActionInput
                    {
                        Keyboard = new[] {Keys.Left},
                        GamePad1 = new[] {Buttons.DPadLeft, Buttons.LeftThumbstickLeft}
                    },
                    Right = new ActionInput
                    {
                        Keyboard = new[] {Keys.Right},
                        GamePad1 = new[] {Buttons.DPadRight, Buttons.LeftThumbstickRight}
                    }
                },
                new PlayerInput
                {
                    FireA = new ActionInput
                    {
                        Keyboard = new[] {Keys.Q},
                        GamePad2 = new[] {Buttons.X, Buttons.RightTrigger}
                    },
                    Jump = new ActionInput
                    {
                        Keyboard = new[] {Keys.W},
                        GamePad2 = new[] {Buttons.A}
                    },
                    Stomp = new ActionInput
                    {
                        Keyboard = new[] {Keys.S},
                        GamePad2 = new[] {Buttons.A}
                    },
                    Up = new ActionInput
                    {
                        Keyboard = new[] {Keys.W},
                        GamePad2 = new[] {Buttons.Y, Buttons.RightShoulder}
                    },
                    Left = new ActionInput
                    {
                        Keyboard = new[] {Keys.A},
                        GamePad2 = new[] {Buttons.DPadLeft, Buttons.LeftThumbstickLeft}
                    },
                    Right = new ActionInput
                    {
                        Keyboard = new[] {Keys.D},
                        GamePad2 = new[] {Buttons.DPadRight, Buttons.LeftThumbstickRight}
                    }
                },
                new PlayerInput
                {
                    FireA = new ActionInput
                    {
                        GamePad3 = new[] {Buttons.X, Buttons.RightTrigger}
                    },
                    Jump = new ActionInput
                    {
                        GamePad3 = new[] {Buttons.A}
                    },
                    Stomp = new ActionInput
                    {
                        GamePad3 = new[] {Buttons.A}
                    },
                    Up = new ActionInput
                    {
                        GamePad3 = new[] {Buttons.Y, Buttons.RightShoulder}
                    },
                    Left = new ActionInput
                    {
                        GamePad3 = new[] {Buttons.DPadLeft, Buttons.LeftThumbstickLeft}
                    },
                    Right = new ActionInput
                    {
                        GamePad3 = new[] {Buttons.DPadRight, Buttons.LeftThumbstickRight}
                    }
                },
                new PlayerInput
                {
                    FireA = new ActionInput
                    {
                        GamePad4 = new[] {Buttons.X, Buttons.RightTrigger}
                    },
                    Jump = new ActionInput
                    {
                        GamePad4 = new[] {Buttons.A}
                    },
                    Stomp = new ActionInput
                    {
                        GamePad4 = new[] {Buttons.A}
                    },
                    Up = new ActionInput
                    {
                        GamePad4 = new[] {Buttons.Y, Buttons.RightShoulder}
                    },
                    Left = new ActionInput
                    {
                        GamePad4 = new[] {Buttons.DPadLeft, Buttons.LeftThumbstickLeft}
                    },
                    Right = new ActionInput
                    {
                        GamePad4 = new[] {Buttons.DPadRight, Buttons.LeftThumbstickRight}
                    }
                }
            };
        }
    }
}
