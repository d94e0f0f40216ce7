namespace RalveRel.Enums
{
    /// <summary>
    /// Light controllers, stored as TB_DEVICE_LIGHT.LightType.
    /// </summary>
    public enum LIGHT_TYPES
    {
        ARDUINO,
        RASPI
    }
}
