/*
 * Store page addresses for installing the child and parent apps: the Android entries point to
 * Google Play and the iOS entries point to the App Store.
 */
namespace Guardian.PCL.Enums
{
    static public class DownloadAlvaRo
    {
        public const string DownloadAppChildAndroid = "https://play.google.com/store/apps/details?id=br.com.guardian.child";
        public const string DownloadAppChildIos = "https://apps.apple.com/app/alvaro-vers%C3%A3o-filhos/id1472807667";
        public const string DownloadAppParentsAndroid = "https://play.google.com/store/apps/details?id=br.com.guardian";
        public const string DownloadAppParentIos = "https://apps.apple.com/br/app/alvaro-vers%C3%A3o-pais/id1446468940";
    }
}
