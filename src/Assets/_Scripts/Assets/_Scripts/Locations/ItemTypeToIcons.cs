/*
 * Maps item types to sprite names for two icon sizes, one method per size; callers pass an
 * Item.TypeE and get back the sprite name.
 */
using System;
using ServerData;

namespace Assets.Plugins.Evolution.GUI.Location {
    public static class ItemTypeToIcons {
        /// <summary>
        /// Several types share a sprite: Gold and Magmatit, and Metal and Steel. Any type not
        /// listed throws ArgumentOutOfRangeException with the type in its message.
        /// </summary>
        public static string TypeToIcoName_66x64(Item.TypeE type) {
            switch (type) {
                case Item.TypeE.Gold: return "ico_magmatit";
                case Item.TypeE.Magmatit: return "ico_magmatit";
                case Item.TypeE.Time: return "ico_clock";

                case Item.TypeE.Diamond:
                    return "ico_diamond";
                case Item.TypeE.Mineral:
                    return "ico_mineral";
                case Item.TypeE.Energy:
                    return "ico_tunderbolt";
                case Item.TypeE.Metal:
                    return "ico_steel";
                case Item.TypeE.Disc:
                    return "ico_cd";

                case Item.TypeE.Steklovit:
                    return "ico_steklovit";
                case Item.TypeE.MagmatitDust:
                    return "ico_magmatit_dust";

                case Item.TypeE.Steel:
                    return "ico_steel";
                case Item.TypeE.Weapon:
                case Item.TypeE.Armor:
                case Item.TypeE.Helm:
                case Item.TypeE.Grenade:
                case Item.TypeE.HealPotion:
                case Item.TypeE.Stimulator:
                case Item.TypeE.Airstrike:
                    // Equipment and consumable types have no icon at this size and return null, so
                    // callers must handle a null name.
                    return null;

                default:
                    throw new ArgumentOutOfRangeException("type=" + type);
            }
        }

        /// <summary>
        /// An extension method, so it can be called as type.TypeToIcoName_64x68(). It has no null
        /// case: every unlisted type throws, including the equipment types that the other method
        /// accepts. It also covers SteklovitCore, Medal and TacticalPoints, which the other method
        /// rejects.
        /// </summary>
        public static string TypeToIcoName_64x68(this Item.TypeE type) {
            switch (type) {
                case Item.TypeE.Time: return "Icon_Clock";
                case Item.TypeE.Steklovit: return "Icon_Crystall";
                case Item.TypeE.SteklovitCore: return "Icon_Stick";
                case Item.TypeE.Magmatit: return "Icon_GemStone";
                case Item.TypeE.MagmatitDust: return "Icon_Gems";
                case Item.TypeE.Disc: return "Icon_LaserDisc";
                case Item.TypeE.Steel: return "Icon_Steel";
                case Item.TypeE.Medal: return "Icon_Medal";
                case Item.TypeE.TacticalPoints: return "Icon_TPoints";

                case Item.TypeE.Gold: return "Icon_GemStone";
                case Item.TypeE.Diamond: return "Icon_Diamond";
                case Item.TypeE.Mineral: return "Icon_Battery";
                case Item.TypeE.Energy: return "Icon_Energy";
                case Item.TypeE.Metal: return "Icon_Steel";

                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }
    }
}
