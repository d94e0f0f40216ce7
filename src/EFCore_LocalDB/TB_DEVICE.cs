/*
 * A row of the local TB_DEVICE table, with one column per property. LocalDBEntities turns off
 * table-name pluralizing, so the class name is the table name. Several int columns here, the
 * restart flags, Suspend, Free and InitScreen, are bool in DeviceModel.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace EFCore_LocalDB
{
    /// <summary>
    /// The kiosk's own row, copied from the central TB_DEVICE with its Id.
    /// </summary>
    public class TB_DEVICE
    {
        /// <summary>
        /// Inserted exactly as set rather than generated, so a row added without an Id gets 0.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Id { get; set; }
        public string DeviceName { get; set; }
        public string Version { get; set; }
        public int Waiting { get; set; }
        public int Volume { get; set; }
        public string Anydesk { get; set; }
        public string Language { get; set; }
        public int IsExeNeedRestart { get; set; }
        public int IsOSNeedRestart { get; set; }
        public int Suspend { get; set; }
        public int Free { get; set; }
        /// <summary>
        /// ThemeType and GroupType hold the int values of THEME_TYPES and GROUP_TYPES, which
        /// DeviceModel keeps as enums.
        /// </summary>
        public int ThemeType { get; set; }
        public int GroupType { get; set; }
        public string Location { get; set; }
        public int InitScreen { get; set; }
        public int RemainPaper { get; set; }
        public DateTime Updated { get; set; }
        public DateTime Created { get; set; }
    }
}
