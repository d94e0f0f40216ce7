namespace RalveRel.Enums
{
    /// <summary>
    /// Sounds that Player plays; each member names a file under Resources/Sounds.
    /// </summary>
    public enum SOUND_TYPE
    {
        CLICK,
        BARCODE,
        CASH,
        POS,
        CAMERA,
        SHUTTER,
        PRINT
    }
}
