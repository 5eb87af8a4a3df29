// Stand-in for the vendor's licence server, which cannot be had here. It refuses every key.
namespace LicenseServer
{
    public static class LicenseServerClient
    {
        public static bool Verify(string email, string key, out string message)
        {
            message = "The licence server could not verify this email and serial key.";
            return false;
        }
    }
}
