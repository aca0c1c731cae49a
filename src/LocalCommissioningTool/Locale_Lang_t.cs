namespace LocalCommissioningTool
{
    /// <summary>
    /// Language of LocalCommissioning Tool, stored as an int under LANG.
    /// </summary>
    public enum Locale_Lang_t
    {
        /// <summary>
        /// English
        /// </summary>
        LOCALE_LANG_ENG = 0,

        /// <summary>
        /// Japanese
        /// </summary>
        LOCALE_LANG_JPN = 1
    }
}
