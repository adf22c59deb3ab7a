namespace Guardian.PCL.Models.Payment
{
    public class PaymentGatewayResultModel
    {
    }
}
