using System.Collections.Generic;
using Guardian.PCL.Models;
using Guardian.Resources;

namespace Guardian.Helpers
{
    public static class Helper
    {
        // the genders a child's profile offers (stored encrypted, shown as chosen)
        public static List<string> GetGenderList() => new List<string> { AppResources.NewAccountFeminine, AppResources.NewAccountMasculine };

        // a "lock all" switch is on when most of its apps are locked
        public static bool GetIsToogledByMostApps(List<AppModel> apps) => GetIsMainToogledByMostApps(apps) == true;

        // whether most of the apps are locked; null when there are none
        public static bool? GetIsMainToogledByMostApps(List<AppModel> apps)
        {
            if (apps == null || apps.Count == 0)
                return null;
            return apps.FindAll(a => a.IsLocked).Count * 2 > apps.Count;
        }
    }
}
