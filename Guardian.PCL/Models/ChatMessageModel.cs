/*
 * A chat message that can be bound in the UI. Its display date string is rebuilt whenever
 * InsertDate is set, and its background color depends on who sent it.
 */
using Guardian.PCL.Helpers;
using MvvmHelpers;
using System;
using System.Collections.Generic;

namespace Guardian.PCL.Models
{
    public class ChatMessageModel : ObservableObject
    {
        private DateTime _insertDate;

        public ChatMessageModel()
        {
            // Starts the token list empty so that callers can add to it without a null check.
            NotificationTokens = new List<string>();
        }

        public string _id { get; set; }
        public string ChildId { get; set; }
        public string ParentId { get; set; }
        public string Platform { get; set; }
        public string Message { get; set; }
        public string Type { get; set; }
        public string PictureUrl { get; set; }
        public List<string> NotificationTokens { get; set; }
        public DateTime InsertDate
        {
            get { return _insertDate; }
            // This setter is the only place that keeps FormatedDate in step with InsertDate. A
            // direct assignment to FormatedDate later will drift from it.
            set
            {
                _insertDate = value;
                // The date goes through ConvertDateToBrazilianDate and is then formatted as
                // hours:minutes followed by day/month/year.
                FormatedDate = Extensions.ConvertDateToBrazilianDate(InsertDate).ToString("HH:mm dd/MM/yyyy");
            }
        }
        public string FormatedDate { get; set; }
        public bool Readed { get; set; }
        public string BackgroundColor
        {
            get
            {
                // Only Parent messages get the light green color. Child messages, or any other or
                // null Type, get white.
                if (Type == ChatMessageType.Parent) return "#d7ffd9";
                else return "#ffffff";
            }
        }
    }

    public static class ChatMessageType
    {
        public static string Parent { get { return "Parent"; } }
        public static string Child { get { return "Child"; } }
    }
}
