/*
 * A push or in-app notification with its target ids, tokens and flags. Its JsonIgnore properties
 * work out a formatted date, a title-based color and a message that can be hidden behind fixed
 * premium text.
 */
using Guardian.PCL.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Guardian.PCL.Models
{
    public class NotificationModel
    {
        public NotificationModel()
        {
            // The constructor sets a fixed default title. Deserialized data can overwrite it.
            Title = "AlvaRo";
            NotificationTokens = new List<string>();
        }

        public string _id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string ChildId { get; set; }
        public string ParentId { get; set; }
        public string Platform { get; set; }
        public bool SaveInDb { get; set; }
        public bool Readed { get; set; }
        public bool HideMessage { get; set; }
        public DateTime InsertDate { get; set; }
        public List<string> NotificationTokens { get; set; }

        [JsonIgnore]
        public string FormatedDate
        {
            get
            {
                return Extensions.ConvertToBrazilianDate(this.InsertDate);
            }
        }

        [JsonIgnore]
        public string TextColor
        {
            get
            {
                // The color depends on a case-sensitive search for " desinstalado" with its
                // leading space. A title containing it gets red, and every other title gets teal.
                return Title.Contains(" desinstalado") ? "#C60439" : "#00887a";
            }
        }

        [JsonIgnore]
        public string PremiumMessage
        {
            get
            {
                // When HideMessage is set, the real Message is replaced by a fixed Portuguese
                // upsell line.
                if (HideMessage)
                    return "Vire Premium e veja mais detalhes";

                return Message;
            }
        }
    }
}
