namespace Guardian.PCL.Enums
{
    public enum OnboardTutorial
    {
        Welcome,
        TimeSleep,
        School,
        Homework,
        DivertScreens,
        CreateRoutine,
        EditRoutine,
        DaysRoutine,
        HoursRoutine,
        ActiveRoutine,
        DropRoutine
    }
}
