/*
 * Outcomes of an emergency unlock code; UndefinedUnblock is 0, so it is the default value.
 */
namespace Guardian.PCL.Enums
{
    public enum EmergencyUnlockType
    {
        UndefinedUnblock,
        FiveMinutesUnblock,
        CodeInvalid,
        CodeAlreadyUsed
    }
}
