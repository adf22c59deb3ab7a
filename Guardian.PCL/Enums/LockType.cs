/*
 * Device lock states; Online is 0, so an unset LockType reads as Online.
 */
namespace Guardian.PCL.Enums
{
    public enum LockType
    {
        Online,
        AllLocked,
        TimeLimitLocked,
        TimeScreenLocked,
        PartialLock,
        AdminDeactivated,
        NoDevice
    }
}
