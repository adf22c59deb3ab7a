/*
 * Two sets of step names as string constants, each value spelled exactly like its member name.
 * Steps runs from StepOne to StepNine. StepsOnboard adds a welcome step, then OnboardOne to
 * OnboardTen and OnboardNext, which mirror the numbered names in OnboardTutorial, including the
 * Eigth spelling.
 */
namespace Guardian.PCL.Enums
{
    /// <summary>
    /// Because these are const, their values are copied into calling code at build time, so
    /// changing a value requires rebuilding every caller.
    /// </summary>
    public static class Steps
    {
        public const string StepOne = "StepOne";
        public const string StepTwo = "StepTwo";
        public const string StepThree = "StepThree";
        public const string StepFour = "StepFour";
        public const string StepFive = "StepFive";
        public const string StepSix = "StepSix";
        public const string StepSeven = "StepSeven";
        public const string StepEight = "StepEight";
        public const string StepNine = "StepNine";
    }

    public static class StepsOnboard
    {
        public const string OnBoardWelcome = "OnBoardWelcome";
        public const string OnboardOne = "OnboardOne";
        public const string OnboardTwo = "OnboardTwo";
        public const string OnboardThree = "OnboardThree";
        public const string OnboardFour = "OnboardFour";
        public const string OnboardFive = "OnboardFive";
        public const string OnboardSix = "OnboardSix";
        public const string OnboardSeven = "OnboardSeven";
        /// <summary>
        /// Eigth is spelled that way in both the name and the value, so any lookup must use that
        /// exact text.
        /// </summary>
        public const string OnboardEigth = "OnboardEigth";
        public const string OnboardNine = "OnboardNine";
        public const string OnboardTen = "OnboardTen";
        public const string OnboardNext = "OnboardNext";
    }
}
