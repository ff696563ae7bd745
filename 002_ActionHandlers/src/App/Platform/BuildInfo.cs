namespace App.Platform
{
    /// <summary>
    /// The kind of this build: debug builds are alpha builds, the others final.
    /// </summary>
    internal class BuildInfo
    {
        public DialogChoice BuildTime()
        {
#if DEBUG
            return DialogChoice.Alpha;
#else
            return DialogChoice.Final;
#endif
        }

        public int BuildRevision()
        {
            return typeof(BuildInfo).Assembly.GetName().Version.Revision;
        }
    }
}
