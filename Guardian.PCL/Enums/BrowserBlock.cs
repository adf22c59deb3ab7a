namespace Guardian.PCL.Enums
{
    public enum BrowserBlock
    {
        NoBlock,
        ByDefault,
        ByBrowser
    }
}
