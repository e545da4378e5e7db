namespace LordeTra
{
    // The on-screen debug log; callers append every frame, so only the newest text is kept.
    public static class LogShow
    {
        private const int maxLength = 2000;
        private static string m_log = string.Empty;

        public static string log
        {
            get { return m_log; }
            set { m_log = value.Length > maxLength ? value.Substring(value.Length - maxLength) : value; }
        }
    }
}
