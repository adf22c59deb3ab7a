namespace Guardian.PCL.Models.AppUsage
{
    public class UsageDailyModel
    {
    }
}
