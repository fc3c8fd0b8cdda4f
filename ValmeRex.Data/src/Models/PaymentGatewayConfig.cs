/*
 * A BaseEntity subclass with no members of its own.
 */
namespace ValmeRex.Data.Models
{
    public class PaymentGatewayConfig : BaseEntity
    {
    }
}
