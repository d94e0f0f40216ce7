namespace RalveRel.Enums
{
    /// <summary>
    /// Device themes, stored as TB_DEVICE.ThemeType. The code names no member.
    /// </summary>
    public enum THEME_TYPES
    {
    }
}
