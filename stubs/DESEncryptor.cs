// Stand-in for the project's DESEncryptor, which decodes the hidden database password.
// No working decoder is written here: Decrypt returns no password (string.Empty), so a bare
// file path opens a database that has no password.
namespace TaldeRa.BaseCommon
{
    public static class DESEncryptor
    {
        public static string Decrypt(string pToDecrypt, string sKey)
        {
            return string.Empty;
        }
    }
}
