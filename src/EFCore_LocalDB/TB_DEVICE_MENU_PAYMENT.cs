namespace EFCore_LocalDB
{
    /// <summary>
    /// A payment type allowed on a device menu.
    /// </summary>
    public class TB_DEVICE_MENU_PAYMENT
    {
        public int Id { get; set; }
        public int DeviceMenuId { get; set; }
        public int PaymentType { get; set; }
    }
}
