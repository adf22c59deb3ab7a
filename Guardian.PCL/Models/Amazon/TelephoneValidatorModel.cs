namespace Guardian.PCL.Models.Amazon
{
    public class TelephoneValidatorModel
    {
    }
}
