namespace RalveRel.Enums
{
    /// <summary>
    /// Cameras. Nothing sets CameraModel.Type, so the zero member, CANON, is the camera used.
    /// </summary>
    public enum CAMERA_TYPES
    {
        CANON,
        LOGITECH
    }
}
