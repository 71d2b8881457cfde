namespace Dravoto.SelteNor
{
    /// <summary>
    /// The variants of App.DisplayAlert: Background picks the message for work that runs in the
    /// background.
    /// </summary>
    public static class DisplayAlertAction
    {
        public const int Default = 0;
        public const int Background = 1;
    }
}
