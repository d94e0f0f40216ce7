using RalveRel.Enums;

namespace RalveRel.Models
{
    /// <summary>
    /// A payment choice of a menu, styled by TemplateHandler.
    /// </summary>
    public class PaymentModel
    {
        public PAYMENT_TYPES Type { get; set; }
        public string Color { get; set; }
        public string ImagePath { get; set; }
        public string Name { get; set; }
    }
}
