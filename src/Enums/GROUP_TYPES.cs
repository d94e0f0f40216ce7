namespace RalveRel.Enums
{
    /// <summary>
    /// Device groups, stored as TB_DEVICE.GroupType; LogHandler picks the Telegram chat by group.
    /// </summary>
    public enum GROUP_TYPES
    {
        ADMIN,
        VELVALIN,
        FOTOMATIK,
        TRVISA,
        IRAK,
        TURKMENISTAN,
        MOBESE,
        KUVETY,
        CEZAYIR
    }
}
