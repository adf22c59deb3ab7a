/*
 * The child profile sent to and from JSON, with its devices and app-lock settings. Several
 * properties marked JsonIgnore are worked out on read. TotalDailyUsedInMinutes and
 * HasAdminDeactivated both go through UpdatedDevices. That getter fetches each device again, one
 * after another, by running DeviceBusiness.GetById synchronously, and then replaces Devices with
 * the results. So every read of those two properties makes one fetch per device and may shrink the
 * list. The other UI properties are plain storage that callers fill in.
 */
using Guardian.PCL.Business;
using Guardian.PCL.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Guardian.PCL.Models
{
    public class ChildModel
    {
        /// <summary>
        /// The constructor starts with an empty device list. JSON data can still replace it.
        /// </summary>
        public ChildModel()
        {
            Devices = new List<DeviceModel>();
        }

        public string _id { get; set; }

        public string ParentId { get; set; }

        public string ParentEmail { get; set; }

        public string Name { get; set; }

        public string Gender { get; set; }

        public string ProfilePictureName { get; set; }

        public string App { get; set; }

        public DateTime InsertDate { get; set; }

        public DateTime? DeleteDate { get; set; }

        public DateTime? BirthDay { get; set; }

        public List<DeviceModel> Devices { get; set; }

        public AppLockModel AppLock { get; set; }

        [JsonIgnore]
        public long TotalDailyUsedInMinutes
        {
            get
            {
                // The sum uses each freshly fetched device's stored TotalDailyUsedInMinutes. Two
                // devices at 30 and 45 give 75.
                return UpdatedDevices.Sum(s => s.TotalDailyUsedInMinutes);
            }
        }

        [JsonIgnore]
        private List<DeviceModel> UpdatedDevices
        {
            get
            {
                // When the list is empty it is returned unchanged and no fetch is made.
                if (!Devices.Any()) return Devices;

                var updatedDevices = new List<DeviceModel>();

                foreach (var device in Devices)
                {
                    // Each device id is fetched with a blocking call, so reading this property on
                    // a UI thread waits for every fetch.
                    var updatedDevice = AsyncHelpers.RunSync(() => DeviceBusiness.GetById(device._id));

                    // A device whose fetch returns null is left out. Because of the assignment
                    // below, it is removed from Devices for good.
                    if (updatedDevice != null)
                        updatedDevices.Add(updatedDevice);
                }

                // The getter changes Devices itself, so later reads see the refreshed objects and
                // not the originals.
                Devices = updatedDevices;

                return Devices;
            }
        }

        [JsonIgnore]
        public string BtnBlockMenuColor { get; set; }

        [JsonIgnore]
        public string BtnBlockMenuSource { get; set; }

        [JsonIgnore]
        public string ProfilePictureUrl
        {
            get
            {
                // With no picture name set, a bundled placeholder image is used. Otherwise the
                // name is added after a fixed storage base and "images/".
                if (this.ProfilePictureName == null)
                    return "ic_avatar.png";

                return "https://media-storage.example/" + "images/" + this.ProfilePictureName;
            }
        }

        [JsonIgnore]
        public bool IsiOS
        {
            get
            {
                // The match is the first device whose DeviceDetail contains "iOS", using a
                // case-sensitive ordinal search. A null Devices list, or no match, gives false.
                var device = this.Devices?.Find(x => x.DeviceDetail != null && x.DeviceDetail.Contains("iOS"));

                return device != null;
            }
        }

        [JsonIgnore]
        public bool HasAdminDeactivated
        {
            get
            {
                bool value = false;

                try
                {
                    // The loop stops at the first device that reports deactivation. Otherwise
                    // value ends as the last device's flag, which is false.
                    foreach (var device in UpdatedDevices)
                    {
                        value = device.IsAdminDeactivated;
                        if (value) break;
                    }
                }
                catch (Exception) { }

                return value;
            }
        }

        [JsonIgnore]
        public string StatusColor { get; set; }

        [JsonIgnore]
        public string StatusName { get; set; }

        [JsonIgnore]
        public bool ShowBlock
        {
            // The opposite of IsiOS, so the block control shows when there is no device whose
            // detail contains "iOS".
            get { return !IsiOS; }
        }

        [JsonIgnore]
        public string BadgeIcon { get; set; }

        [JsonIgnore]
        public string UnreadMessages { get; set; }

        [JsonIgnore]
        public string BatteryImg { get; set; }
        [JsonIgnore]
        public string BatteryLevel { get; set; }

    }
}
