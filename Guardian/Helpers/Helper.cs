using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Guardian.PCL.Enums;
using Guardian.PCL.Models;
using Guardian.Resources;
using Guardian.Shared;

namespace Guardian.Helpers
{
    public class Helper
    {
        // The genders a child's profile offers (stored encrypted, shown as chosen)
        public static List<string> GetGenderList() => new List<string> { AppResources.NewAccountFeminine, AppResources.NewAccountMasculine };

        // The lock switch of a list of apps: on when most of them are locked
        public static bool GetIsToogledByMostApps(List<AppModel> apps) => GetIsMainToogledByMostApps(apps) ?? false;

        // What most of the apps are (locked or not); null with no apps or a tie
        public static bool? GetIsMainToogledByMostApps(List<AppModel> apps)
        {
            var locked = apps?.Count(a => a.IsLocked) ?? 0;
            var unlocked = (apps?.Count ?? 0) - locked;
            return locked == unlocked ? null : locked > unlocked;
        }

        // The emergency unlock keys that the child's phone checks (EmergencyUnlockType): six digits from the parent's
        // account (the child's ParentId) and the minute the key is made; the child's phone recomputes them for the last
        // five minutes. A FiveMinutesUnblock key unlocks the phone for five minutes, an UndefinedUnblock key until locked again.
        public string GenerateEmergencyKeyFiveMinutes() => EmergencyKey(EmergencyUnlockType.FiveMinutesUnblock);

        public string GenerateEmergencyKey() => EmergencyKey(EmergencyUnlockType.UndefinedUnblock);

        static string EmergencyKey(EmergencyUnlockType type)
        {
            var minute = (long)(DateTime.UtcNow - DateTime.UnixEpoch).TotalMinutes;
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(SessionManager.GetParentFromSession()?._id ?? ""));
            var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes($"{type}:{minute}"));
            return (BitConverter.ToUInt32(hash, 0) % 1000000).ToString("000000");
        }
    }
}
