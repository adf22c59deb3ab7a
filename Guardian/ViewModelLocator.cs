namespace Guardian
{
    /// <summary>
    /// Static class providing the available ViewModel instances
    /// to XAML bindings.
    /// </summary>
    public static class ViewModelLocator
    {
        private static MainChatViewModel _chatVm;
        public static MainChatViewModel MainChatViewModel => _chatVm ?? (_chatVm = new MainChatViewModel(null));
    }
}
