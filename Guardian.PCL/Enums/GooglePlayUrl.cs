/*
 * Holds one Google Play page address, the same text as DownloadAlvaRo.DownloadAppParentsAndroid.
 */
namespace Guardian.PCL.Enums
{
    public static class GooglePlayUrl
    {
        public const string Avaliate = "https://play.google.com/store/apps/details?id=br.com.guardian";
    }
}
