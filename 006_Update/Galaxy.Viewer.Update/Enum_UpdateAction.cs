namespace Galaxy.Viewer.Update
{
    public enum Enum_UpdateAction
    {
        /// <summary>
        /// Zero is the enum default, so an UpdateAction field never assigned reads as Ignore.
        /// </summary>
        Ignore = 0,
        Update = 1,
        Delete = 2,
    }
}
