/*
 * Shared UI and notification constants: notification ids, a scene name, font glyph strings wrapped
 * in white color tags, fixed text colors both as Color32 and as "[RRGGBB]" tags, and a named
 * palette. The helpers build "[RRGGBB]text[-]" strings from a Color or a palette name and color
 * UILabel text, so the palette dictionary must hold every ColorsNames member.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Assets.Plugins.Common;
using Evolution.Client;
using Yarx;
using Yarx.Collections;
using Yarx.Subjects;

using ServerData;
using Evolution.GameModel;


namespace Assets.Plugins.GameModel
{
    public static class Constants
    {
        public const int FontSpaceAdvanceK = 2;
        #region MACRO CONSTANTS
        /// <summary>
        /// One of the four ids returned by AllNotificationIds.
        /// </summary>
        internal const string NotificationIdBuildingFullResources = "building.full_resources.";
        internal const string NotificationIdRestoreFullEnery = "restore_full_energy";
        internal const string NotificationIdPvPListUpdate = "pvp_list_update";
        internal const string SceneNameGameStartup = "game_startup";
        internal const string NotificationIdHealthRestore = "healthrestore";
        /// <summary>
        /// Not included in AllNotificationIds.
        /// </summary>
        internal const string NotificationExit = "onExit";
        internal const int AirstrikeByEnemyCooldown = 2000;


        #endregion

        #region SYMBOL LIST
        // !!! добавлено из-за различия шрифтов
        public static readonly string DocumentSymbol = MakeSymbol(0x8C);
        /// <summary>
        /// Each symbol is built by the private MakeSymbol(int), which casts the code to one char
        /// and wraps it as "[FFFFFF]c[-]", so it renders white whatever the label's own color.
        /// </summary>
        public static readonly string GoldSymbol = MakeSymbol(0x8A);
        public static readonly string DiamondSymbol = MakeSymbol(0x80);
        public static readonly string EnergySymbol = MakeSymbol(0x81);
        public static readonly string CombustionFireSymbol = MakeSymbol(0x82);
        public static readonly string ExplosionFireSymbol = MakeSymbol(0x83);
        public static readonly string BulletSymbol = MakeSymbol(0x84);

        public static readonly string ClipSymbol = MakeSymbol(0x9C);
        public static readonly string StarSymbol = MakeSymbol(0x9D);
        public static readonly string CorrosionSymbol = MakeSymbol(0x9E);

        public static readonly string ArmorSymbol = MakeSymbol(0x85);
        public static readonly string ArmorBulletSymbol = MakeSymbol(0x86);
        public static readonly string ArmorEnergySymbol = MakeSymbol(0x87);
        public static readonly string ArmorFireSymbol = MakeSymbol(0x88);
        public static readonly string ArmorHazardSymbol = MakeSymbol(0x89);
        public static readonly string IconBattery = MakeSymbol(0x91);
        public static readonly string IconClock = MakeSymbol(0x8B);
        /// <summary>
        /// Same code as GoldSymbol and IconGemStone, so all three strings are equal; changing one
        /// code leaves the others as they are.
        /// </summary>
        public static readonly string IconCoin = MakeSymbol(0x8A);
        public static readonly string IconCrystall = MakeSymbol(0x8D);
        public static readonly string IconDiamond = MakeSymbol(0x8E);
        public static readonly string IconEnergy = MakeSymbol(0x8F);
        public static readonly string IconTPoints = MakeSymbol(0x90);
        public static readonly string IconGemStone = MakeSymbol(0x8A);
        public static readonly string IconLaserDisc = MakeSymbol(0x93);
        public static readonly string IconMedal = MakeSymbol(0x94);
        public static readonly string IconStar = MakeSymbol(0x95);
        public static readonly string IconSteel = MakeSymbol(0x96);
        public static readonly string IconStimulator = MakeSymbol(0x97);
        public static readonly string IconGlobe = MakeSymbol(0x9F);
        public static readonly string IconAccuracy = MakeSymbol(0x98);
        public static readonly string IconLife = MakeSymbol(0x99);
        public static readonly string IconLuck = MakeSymbol(0x9A);

        // !!! шрифт
        public static readonly string IconArrow = string.Format("{0}", (char)0x9B);

        /// <summary>
        /// Codes above 0xFF still fit in a single 16-bit char and get the same white wrapper.
        /// </summary>
        public static readonly string IconAmmoHG = MakeSymbol(0x2B0);
        public static readonly string IconAmmoMG = MakeSymbol(0x2B1);
        public static readonly string IconAmmoSG = MakeSymbol(0x2B2);
        #endregion

        #region COLOR CONSTATNTS

        /// <summary>
        /// Each text color appears twice, as a Color32 and as a tag string with the same hex
        /// digits; editing one needs the matching edit in the other.
        /// </summary>
        public static readonly Color32 GreenTextColorRGBA = new Color32(0xA7, 0xCD, 0x2A, 0xFF);
        public static readonly String GreenTextColorString = "[A7CD2A]";
        
        public static readonly Color32 GrayTextColorRGBA = new Color32(0x6A, 0x68, 0x3F, 0xFF);
        public static readonly String GrayTextColorString = "[6A683F]";
        
        public static readonly Color32 WhiteTextColorRGBA = new Color32(0xDF, 0xD7, 0xBD, 0xFF);
        public static readonly String WhiteTextColorString = "[DFD7BD]";
        
        public static readonly Color32 OrangeTextColorRGBA            = new Color32(0xFE, 0x7E, 0x0D, 0xFF);
        public static readonly String  OrangeTextColorString = "[FE7E0D]";

        public static readonly Color32 RedTextColorRGBA = new Color32(0xFF, 0x00, 0x00, 0xFF);
        public static readonly String RedTextColorString = "[FF0000]";

        /// <summary>
        /// A single char rather than a string, so it cannot go through MakeSymbol(int).
        /// </summary>
        public static readonly char InfinitySign = '∞';

        /// <summary>
        /// Keys into ColorsValues; a member added here also needs an entry there.
        /// </summary>
        public enum ColorsNames
        {
            White, //FF - 255
	        ButtonGrayText, //74-116
	        ButtonGreenText,    //193
	        ButtonOrangeText, //FE - 254
	        ButtonRedText,	//ED - 237
            OliveDrab1,     //D0
            Khaki3,         //D3
            OldLace,        //C6
            Snow,           //EC
            Gold1,          //FF
            Tan1,           //FF
            Brown3,         //ED
            Turquoise1,     //3A
            Bisque4,        //B1
            Bisque1,        //D4
            DarkGoldenrod1, //FF
            Red,            //DD
            BlackAsVip,     //64
            ButtonBlue,     //21
            ButtonBlueOuterLabel, //9C
            TextRed,        //ED
            TextBlue,       //3A
            TextGrayLight,  //C6
            MenuItemActiveNameColor, //FF
            HeaderGold,     //FF
            HeaderDark,     //8A
            Silver,         //C0
            Violet,         //C8
            Background,     //40
            RedNormal,      //DD
            GreenNormal,    //4C
            Green,          //3C
            Gold,           //FF
        }
        /// <summary>
        /// Holds one entry for each of the 33 ColorsNames members. A duplicate key in this
        /// initializer would throw when Constants is first used, and several names, such as
        /// ButtonRedText, Brown3 and TextRed, share one value.
        /// </summary>
        public static readonly Dictionary<ColorsNames, Color32> ColorsValues = new Dictionary<ColorsNames, Color32>()
        {
            {ColorsNames.White, new Color32(0xFF, 0xFF, 0xFF, 0xFF)},
            {ColorsNames.ButtonGrayText, new Color32(0x74, 0x74, 0x4B, 0xFF)},
            {ColorsNames.ButtonGreenText, new Color32(0xC1, 0xEB, 0x32, 0xFF)},
            {ColorsNames.ButtonOrangeText, new Color32(0xFE, 0x8C, 0x21, 0xFF)},
            {ColorsNames.ButtonRedText,	 new Color32(0xED, 0x2F, 0x08, 0xFF)},
            {ColorsNames.OliveDrab1, new Color32(0xD0, 0xDF, 0x1E, 0xFF)},
            {ColorsNames.Khaki3,new Color32(0xD3, 0xC9, 0x6B, 0xFF)},
            {ColorsNames.OldLace,new Color32(0xC6, 0xC5, 0xC0, 0xFF)},
            {ColorsNames.Snow,	new Color32(0xEC, 0xE9, 0xDE, 0xFF)},
            {ColorsNames.Gold1, new Color32(0xFF, 0xD2, 0x00, 0xFF)},
            {ColorsNames.Tan1,	new Color32(0xFF, 0x9D, 0x1D, 0xFF)},
            {ColorsNames.Brown3, new Color32(0xED, 0x2F, 0x08, 0xFF)},
            {ColorsNames.Turquoise1, new Color32(0x3A, 0xF0, 0xFF, 0xFF)},
            {ColorsNames.Bisque4, new Color32(0xB1, 0xAD, 0x83, 0xFF)},
            {ColorsNames.Bisque1, new Color32(0xD4, 0xCA, 0xAB, 0xFF)},
            {ColorsNames.DarkGoldenrod1, new Color32(0xFF, 0x90, 0x24, 0xFF)},
            {ColorsNames.Red, new Color32(0xDD, 0x08, 0x00, 0xFF)},
            {ColorsNames.BlackAsVip, new Color32(0x40, 0x24, 0x08, 0xFF)},
            {ColorsNames.ButtonBlue, new Color32(0x21, 0x8C, 0xFE, 0xFF)},
            {ColorsNames.ButtonBlueOuterLabel, new Color32(0x9C, 0xD8, 0xFF, 0xFF)},
            {ColorsNames.TextRed, new Color32(0xED, 0x2F, 0x08, 0xFF)},
            {ColorsNames.TextBlue, new Color32(0x3A, 0xB4, 0xFF, 0xFF)},
            {ColorsNames.TextGrayLight, new Color32(0xC6, 0xC5, 0xC0, 0xFF)},
            {ColorsNames.MenuItemActiveNameColor, new Color32(0xFF, 0xF4, 0xC8, 0xFF)},
            {ColorsNames.HeaderGold, new Color32(0xFF, 0xD2, 0x00, 0xFF)},
            {ColorsNames.HeaderDark, new Color32(0x8A, 0x7A, 0x5A, 0xFF)},
            {ColorsNames.Silver, new Color32(0xC0, 0xC0, 0xC0, 0xFF)},
            {ColorsNames.Violet, new Color32(0xC8, 0x7D, 0xFF, 0xFF)},
            {ColorsNames.Background, new Color32(0x40, 0x3A, 0x2E, 0xFF)},
            {ColorsNames.RedNormal, new Color32(0xDD, 0x08, 0x00, 0xFF)},
            {ColorsNames.GreenNormal, new Color32(0x4C, 0xD6, 0x2E, 0xFF)},
            {ColorsNames.Green, new Color32(0x3C, 0xC8, 0x1E, 0xFF)},
            {ColorsNames.Gold, new Color32(0xFF, 0xD2, 0x00, 0xFF)},
        };
      

        /// <summary>
        /// Builds a new four-element array on every read, so a caller can change its copy without
        /// affecting others.
        /// </summary>
        internal static string[] AllNotificationIds
        {
            get { return new string[] { NotificationIdBuildingFullResources, NotificationIdRestoreFullEnery, NotificationIdHealthRestore, NotificationIdPvPListUpdate }; }
        }
        #endregion

        /// <summary>
        /// Casts the int to a char and wraps it as "[FFFFFF]c[-]".
        /// </summary>
        private static string MakeSymbol(int x)
        {
            return String.Format("[FFFFFF]{0}[-]", (char)x);
        }

        /// <summary>
        /// The Color32 is converted implicitly to Color by dividing each channel by 255; a name
        /// with no entry throws KeyNotFoundException.
        /// </summary>
        public static Color GetColor(Constants.ColorsNames colorName)
        {
	        return ColorsValues[colorName];
        }
        /// <summary>
        /// Scales each channel to 0 to 255, rounds it and packs the channels into a 24-bit value
        /// printed as six hex digits. For example, r=1, g=0, b=0 gives 0xFF0000 and the string
        /// "[FF0000]symb[-]"; alpha is ignored.
        /// </summary>
        public static string MakeSymbol(string symb, UnityEngine.Color color)
        {
            int val = Mathf.RoundToInt(color.r * 255) << 16 | Mathf.RoundToInt(color.g * 255) << 8 | Mathf.RoundToInt(color.b*255); 
            return Utils.F("[{0:X6}]{1}[-]", val, symb);
        }
        /// <summary>
        /// The palette Color32 goes through Color and back through rounding, so 0xA7 becomes
        /// 167/255, then 167 again, and the hex in the tag matches the dictionary.
        /// </summary>
        public static string MakeSymbol(string symb, Constants.ColorsNames color)
        {
	        return Constants.MakeSymbol(symb, Constants.ColorsValues[color]);
        }

        /// <summary>
        /// Colors the label through its named-color call and then sets the text.
        /// </summary>
        public static void SetLabelText(UILabel label, string text, Constants.ColorsNames color)
        {
            label.SetNamedColor(color);
            label.text = text;
        }

        public static void SetLabelText(UILabel label, string text, bool positive, Constants.ColorsNames posColor = Constants.ColorsNames.ButtonGreenText)
        {
	        // false always selects ButtonRedText, and true selects posColor, which defaults to
	        // ButtonGreenText.
	        Constants.SetLabelText(label, text, !positive ? Constants.ColorsNames.ButtonRedText : posColor);
        }
    }
}
