namespace RalveRel.Enums
{
    /// <summary>
    /// Payment kinds, stored as TB_DEVICE_MENU_PAYMENT.PaymentType.
    /// </summary>
    public enum PAYMENT_TYPES
    {
        CASH,
        POS,
        QR,
        IRAQ,
        FLASK
    }
}
