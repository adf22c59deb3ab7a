/*
 * Onboarding tutorial steps, plus a second numbered set that reuses the same values.
 */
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
        DropRoutine,
        /// <summary>
        /// One restarts the count at 0, so each numbered name aliases a tutorial step: One equals
        /// Welcome, Ten equals ActiveRoutine (9), and Next equals DropRoutine (10); because of
        /// this, ToString on such a value may return either name.
        /// </summary>
        One = 0, Two, Three, Four, Five, Six, Seven, Eigth, Nine, Ten, Next // LimiteOnboarding's steps, from the default
    }
}
