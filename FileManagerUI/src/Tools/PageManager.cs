namespace FileManagerUI.Tools
{
    /// <summary>
    /// Holds the one planning window, so that the command shows the same window again.
    /// </summary>
    public static class PageManager
    {
        public static MainWindow MainWindow { get; set; }
    }
}
