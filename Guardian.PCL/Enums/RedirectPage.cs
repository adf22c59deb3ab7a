namespace Guardian.PCL.Enums
{
    /// <summary>
    /// Default is zero, so an unset RedirectPage means Default.
    /// </summary>
    public enum RedirectPage
    {
        Default,
        ChatPage,
        InstallProcess,
        TemporaryUnlock
    }
}
