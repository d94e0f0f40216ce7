/*
 * Holds the kiosk's settings in one object. It carries TB_DEVICE's fields, with the int flags as
 * bool and theme and group as enums, plus the camera, light and printer models and the language
 * and menu lists.
 */
using System;
using System.Collections.Generic;
using RalveRel.Enums;

namespace RalveRel.Models
{
    /// <summary>
    /// The kiosk as DeviceHandler builds it from the local database.
    /// </summary>
    public class DeviceModel
    {
        public int Id { get; set; }
        public string DeviceName { get; set; }
        public string Version { get; set; }
        public int Waiting { get; set; }
        public int Volume { get; set; }
        /// <summary>
        /// A LanguageModel here but a string in TB_DEVICE. Player reads its LanguageCode and falls
        /// back to "TR" when the device or its language is null.
        /// </summary>
        public LanguageModel Language { get; set; }
        public bool IsExeNeeedRestart { get; set; }
        public bool IsOSNeeedRestart { get; set; }
        public bool Suspend { get; set; }
        public bool Free { get; set; }
        public bool InitScreen { get; set; }
        public THEME_TYPES Theme { get; set; }
        public GROUP_TYPES Group { get; set; }
        public CameraModel Camera { get; set; }
        public LightModel Light { get; set; }
        public PrinterModel Printer { get; set; }
        /// <summary>
        /// Languages and Menus start as empty lists, so they are never null unless a caller assigns
        /// null.
        /// </summary>
        public List<LanguageModel> Languages { get; set; } = new List<LanguageModel>();
        public List<MenuModel> Menus { get; set; } = new List<MenuModel>();
        public DateTime LastUpdate { get; set; }
        public DateTime Created { get; set; }
        public string Location { get; set; }
        public int RemainPaper { get; set; }
    }
}
