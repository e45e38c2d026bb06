/*
 * Assembles a NetworkPlayer from random picks: one unlocked item for each of five customization
 * types, a color, and a caveman name tagged as AI. The player's input comes from
 * PlayerInput.CreateRemote.
 */
using Bismuth.Framework;
using MeIsland.Input;
using MeIsland.Net;
using MeIsland.Repositories;

namespace MeIsland.AI
{
    public static class AIPlayerFactory
    {
        /// <summary>
        /// Builds a computer player with random color and random unlocked looks. Each unlocked list
        /// must be non-empty or indexing throws.
        /// </summary>
        public static NetworkPlayer Create(int id)
        {
            // MainGame.Instance must already be set before Create runs, because every repository
            // call below goes through it.
            MainGame game = MainGame.Instance;

            // These five arrays are indexed below in the same order, hair, nose, beard, clothes,
            // helmet, that GetByIds receives.
            CustomizationItem[] hairs = game.CustomizationRepository.GetAllUnlocked(CustomizationType.Hair);
            CustomizationItem[] noses = game.CustomizationRepository.GetAllUnlocked(CustomizationType.Nose);
            CustomizationItem[] beards = game.CustomizationRepository.GetAllUnlocked(CustomizationType.Beard);
            CustomizationItem[] clothes = game.CustomizationRepository.GetAllUnlocked(CustomizationType.Clothes);
            CustomizationItem[] helmets = game.CustomizationRepository.GetAllUnlocked(CustomizationType.Helmet);

            // Upper bound excluded if Next follows System.Random, so color is 0 to 2.
            int color = RandomHelper.Next(0, 3);
            // A new name repository is built on each call, and a picked name N becomes "N (AI)".
            string name = new CavemanNameRepository().GetRandomName() + " (AI)";

            // id is cast to byte, so an id above 255 wraps in the default unchecked context, for
            // example 256 becomes 0.
            return new NetworkPlayer((byte) id, (byte) color, name, true,  0, true)
                                               {
                                                   Customizations = game.CustomizationRepository.GetByIds(new[] {
                                                       hairs[RandomHelper.Next(0, hairs.Length)].Id,
                                                       noses[RandomHelper.Next(0, noses.Length)].Id,
                                                       beards[RandomHelper.Next(0, beards.Length)].Id,
                                                       clothes[RandomHelper.Next(0, clothes.Length)].Id,
                                                       helmets[RandomHelper.Next(0, helmets.Length)].Id }),

                                                       PlayerInput = PlayerInput.CreateRemote()
                                               };
        }
    }
}
