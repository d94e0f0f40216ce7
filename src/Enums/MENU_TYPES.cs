namespace RalveRel.Enums
{
    /// <summary>
    /// Menu kinds. The values are the TB_MENU ids, so (MENU_TYPES)deviceMenu.MenuId names the menu.
    /// </summary>
    public enum MENU_TYPES
    {
        POLACARD = 1,
        FILMARK = 2,
        PASSPHOTO = 3,
        CINEDATE = 4,
        PHOTOROLL = 5,
        RETROFILM = 6,
        LOVECARD = 7,
        POSTCARD = 8,
        BOOKMARK = 9
    }
}
