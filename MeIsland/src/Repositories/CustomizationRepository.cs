/*
 * Holds the fixed catalog of character customization items together with a set of unlock keys that
 * is saved to disk. An item's index in the catalog is its id, so GetById and both GetByIds
 * overloads resolve ids by position, and inserting or reordering entries changes what existing ids
 * refer to. Items that carry a Guid stay out of GetAllUnlocked until that Guid is added, either by
 * UnlockItem or by LoadUnlocks reading it back. SaveUnlocks writes the set to a text file with one
 * key per line. GetByIds also filters a chosen outfit, dropping items whose type another chosen
 * item disallows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MeIsland.Repositories
{
    public class CustomizationRepository
    {
        /// <summary>
        /// Order defines ids: index 0 is the first hair entry, and every later entry is counted in
        /// sequence. Entries built with an extra Guid are locked until that key is unlocked.
        /// </summary>
        private readonly CustomizationItem[] _items = new CustomizationItem[]
            {
                new CustomizationItem(CustomizationType.Hair, "Awsome", "Hair3"),
                new CustomizationItem(CustomizationType.Hair, "Punk Hair", "Hair4"),
                new CustomizationItem(CustomizationType.Hair, "Shaggy Hair", "Hair5"),
                new CustomizationItem(CustomizationType.Hair, "Baby Hair", "Hair6"),
                new CustomizationItem(CustomizationType.Hair, "Hat", "Hair7", new Guid("c9be398c-0926-4ed8-a1ec-dc5b0a04c77b")),
                new CustomizationItem(CustomizationType.Hair, "Bone Hair", "Hair8"),
                new CustomizationItem(CustomizationType.Hair, "Big Hair", "Hair9"),
                new CustomizationItem(CustomizationType.Hair, "Big Hair", "Hair10"),
                new CustomizationItem(CustomizationType.Hair, "Big Hair", "Hair11"),
                new CustomizationItem(CustomizationType.Hair, "Feather", "Hair12", new Guid("bd55599a-80fc-44a0-8696-e4ac071dfe3f")),
                new CustomizationItem(CustomizationType.Hair, "Far Cry Hair", "Hair13"),
                new CustomizationItem(CustomizationType.Hair, "Guile Hair", "Hair14"),
                new CustomizationItem(CustomizationType.Hair, "Scientist Hair", "Hair15"),
                new CustomizationItem(CustomizationType.Hair, "Wolfhead", "Hair16"),
                new CustomizationItem(CustomizationType.Hair, "Halo", "Hair17", new Guid("c6d4a661-2a5c-4ed4-8da2-cba3520836cb")),
                new CustomizationItem(CustomizationType.Hair, "Crown", "Hair18", new Guid("7425cb0e-934d-44f4-9239-36bfd33fcc59")),
                new CustomizationItem(CustomizationType.Hair, "No Hair", ""),
                new CustomizationItem(CustomizationType.Hair, "Monkey Head", "Monkey", new Guid("09533e64-10b4-4b4b-9d42-0b565dfb574f"), new CustomizationType[] { CustomizationType.Nose, CustomizationType.Beard }),
                new CustomizationItem(CustomizationType.Hair, "Bismuth Cap", "BismuthCap", new Guid("461b8b8e-5385-4100-92c7-7121ee9f27c4")),
                new CustomizationItem(CustomizationType.Hair, "Test", "TestHairMultiColor"),
                new CustomizationItem(CustomizationType.Nose, "Nose 1", "Face0"),
                new CustomizationItem(CustomizationType.Nose, "Nose 2", "Face1"),
                new CustomizationItem(CustomizationType.Nose, "Nose 2", "Face2"),
                new CustomizationItem(CustomizationType.Nose, "Nose 3", "Face3"),
                new CustomizationItem(CustomizationType.Nose, "Nose 4", "Face4"),
                new CustomizationItem(CustomizationType.Nose, "Nose 5", "Face5"),
                new CustomizationItem(CustomizationType.Nose, "Bone Nose", "Face6"),
                new CustomizationItem(CustomizationType.Nose, "Sunglasses Nose", "Face7", new Guid("5afb901b-6dc2-469f-99bd-d9ff3c6b6f42")),
                new CustomizationItem(CustomizationType.Nose, "Drunk Nose", "Face8"),
                new CustomizationItem(CustomizationType.Nose, "Cyborg Nose", "Face9", new Guid("1085fc1e-d997-436b-8a46-2072a93c3fbb")),
                new CustomizationItem(CustomizationType.Nose, "Scarface Nose", "Face10"),
                new CustomizationItem(CustomizationType.Nose, "Facepaint Nose", "Face11"),
                new CustomizationItem(CustomizationType.Nose, "Snot Nose 5", "Face12"),
                new CustomizationItem(CustomizationType.Beard, "Beard 0", "Beard0"),
                new CustomizationItem(CustomizationType.Beard, "Beard 1", "Beard1"),
                new CustomizationItem(CustomizationType.Beard, "Beard 2", "Beard2"),
                new CustomizationItem(CustomizationType.Beard, "Beard 3", "Beard3"),
                new CustomizationItem(CustomizationType.Beard, "Beard 4", "Beard4"),
                new CustomizationItem(CustomizationType.Beard, "Beard 5", "Beard5"),
                new CustomizationItem(CustomizationType.Beard, "No Beard", ""),
                new CustomizationItem(CustomizationType.Beard, "Full Beard", "Beard6", CustomizationType.Hair),
                new CustomizationItem(CustomizationType.Beard, "Sailor Beard", "Beard7", CustomizationType.Hair),
                new CustomizationItem(CustomizationType.Beard, "Old Man Beard", "Beard8", CustomizationType.Hair),
                new CustomizationItem(CustomizationType.Beard, "Colonel Beard", "Beard9"),
                new CustomizationItem(CustomizationType.Beard, "Jawbone Beard", "Beard10"),
                new CustomizationItem(CustomizationType.Clothes, "Yellow", "Clothes01"),
                new CustomizationItem(CustomizationType.Clothes, "Yellow", "Clothes02"),
                new CustomizationItem(CustomizationType.Clothes, "Yellow", "Clothes03"),
                new CustomizationItem(CustomizationType.Clothes, "Yellow", "Clothes04"),
                new CustomizationItem(CustomizationType.Clothes, "Yellow", "Clothes05"),
                new CustomizationItem(CustomizationType.Clothes, "Yellow", "Clothes06"),
                new CustomizationItem(CustomizationType.Clothes, "Yellow", "Clothes07"),
                new CustomizationItem(CustomizationType.Clothes, "Yellow", "Clothes08"),
                new CustomizationItem(CustomizationType.Clothes, "Yellow", "Clothes09"),
                new CustomizationItem(CustomizationType.Clothes, "Yellow", "ClothesCrock"),
                new CustomizationItem(CustomizationType.Clothes, "Yellow", "JaguarClothes"),
                new CustomizationItem(CustomizationType.Clothes, "Yellow", "TigerTailClothes", new Guid("07c7e540-8dc3-4069-83d1-4e4f3f3fc4ef")),
                new CustomizationItem(CustomizationType.Clothes, "Yellow", "GiraffeClothes"),
                new CustomizationItem(CustomizationType.Helmet, "Triceratops Helmet", "Skull"),
                new CustomizationItem(CustomizationType.Helmet, "T-Rex Helmet", "T-RexHelmet"),
                new CustomizationItem(CustomizationType.Helmet, "Terror Bird Skull", "BirdHelmet"),
                new CustomizationItem(CustomizationType.Helmet, "Sabertooth Skull", "SaberHelmet")
            };

        /// <summary>
        /// A relative path, so it resolves against the process's current directory.
        /// </summary>
        private readonly string _unlocksFilePath = "Content\\.unlocks";
        /// <summary>
        /// A set, so repeated unlocks and reloads keep a single copy of each key.
        /// </summary>
        private readonly HashSet<Guid> _unlocks = new HashSet<Guid>();

        public void LoadUnlocks()
        {
            // A missing file means nothing new is unlocked; keys already in the set are kept,
            // because loading only adds to it.
            if (File.Exists(_unlocksFilePath))
            {
                try
                {
                    // ToList parses every line before any key is added, so one malformed line
                    // throws first and the file contributes no keys; the catch then only logs.
                    File.ReadLines(_unlocksFilePath).Select(key => new Guid(key)).ToList().ForEach(key => _unlocks.Add(key));
                }
                catch
                {
                    Console.WriteLine("Failed to load unlocks.");
                }
            }
        }

        public void SaveUnlocks()
        {
            try
            {
                // Overwrites the file with the whole set, one Guid string per line; any failure is
                // logged and otherwise ignored.
                File.WriteAllLines(_unlocksFilePath, _unlocks.Select(key => key.ToString()));
            }
            catch
            {
                Console.WriteLine("Failed to save unlocks.");
            }
        }

        public void UnlockItem(Guid key)
        {
            if (!_unlocks.Contains(key))
            {
                _unlocks.Add(key);
            }

            // The file is rewritten on every call, even when the key was already unlocked.
            SaveUnlocks();
        }

        public CustomizationItem[] GetAllUnlocked(CustomizationType type)
        {
            // An item is available if its Key equals Guid.Empty or its key is unlocked; results
            // keep catalog order.
            return _items.Where(i => i.Type == type && (i.Key == Guid.Empty || _unlocks.Contains(i.Key))).ToArray();
        }

        public CustomizationItem GetById(int id)
        {
            // An out-of-range id throws IndexOutOfRangeException; it does not return null.
            return _items[id];
        }

        public CustomizationItem[] GetByIds(int[] ids)
        {
            // Two passes, so the order of ids does not matter. The first gathers the
            // DisallowedTypes of every chosen item, and the second keeps only items whose type is
            // not among them. If one chosen item disallows Beard, every chosen Beard item is
            // dropped, wherever it sits in ids. Duplicate ids give duplicate items.
            List<CustomizationItem> items = new List<CustomizationItem>();
            List<CustomizationType> disallowedTypes = new List<CustomizationType>();
            for (int idsIndex = 0; idsIndex < ids.Length; idsIndex++)
            {
                CustomizationItem item = GetById(ids[idsIndex]);
                disallowedTypes.AddRange(item.DisallowedTypes);
            }

            for (int idsIndex = 0; idsIndex < ids.Length; idsIndex++)
            {
                CustomizationItem item = GetById(ids[idsIndex]);

                if (!disallowedTypes.Contains(item.Type))
                {
                    items.Add(item);
                }
            }

            return items.ToArray();
        }

        /// <summary>
        /// Byte overload with the same two-pass filtering; each byte is an index into the catalog.
        /// </summary>
        public CustomizationItem[] GetByIds(byte[] ids)
        {
            List<CustomizationItem> items = new List<CustomizationItem>();
            List<CustomizationType> disallowedTypes = new List<CustomizationType>();
            for (int idsIndex = 0; idsIndex < ids.Length; idsIndex++)
            {
                CustomizationItem item = GetById(ids[idsIndex]);
                disallowedTypes.AddRange(item.DisallowedTypes);
            }

            for (int idsIndex = 0; idsIndex < ids.Length; idsIndex++)
            {
                CustomizationItem item = GetById(ids[idsIndex]);

                if (!disallowedTypes.Contains(item.Type))
                {
                    items.Add(item);
                }
            }

            return items.ToArray();
        }
    }
}
