namespace TorriMex
{
    /// <summary>
    /// The sign-up licence text and its version, which Signup sends back.
    /// </summary>
    public class LicenseInfo
    {
        public int version;
        public string license;
    }
}
