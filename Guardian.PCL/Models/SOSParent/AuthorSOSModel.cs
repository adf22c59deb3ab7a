/*
 * Author profile with the books it refers to. The image member turns the stored image name into a
 * path the UI can load.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Guardian.PCL.Models.SOSParent
{
    public class AuthorSOSModel
    {
        public string _id { get; set; }
        public string AuthorImage { get; set; }
        public string Name { get; set; }
        public string Profession { get; set; }
        public string Gender { get; set; }
        public string Description { get; set; }
        public List<Books> ReferBooks { get; set; }
        public DateTime InsertDate { get; set; }

        [JsonIgnore]
        public string AuthorImagelUri
        {
            get
            {
                // Only null falls back to the local avatar; any other value, including empty, is
                // appended to the remote images path.
                if (this.AuthorImage == null) 
                    return "ic_avatar.png";
                
                return  @"https://storage.example/" +
                        @"images/" +
                        this.AuthorImage;
             }
        }

        /// <summary>
        /// Nested so it is referenced as AuthorSOSModel.Books; each item is just title, author and
        /// publisher.
        /// </summary>
        public class Books
        {
            public string TitleBook { get; set; }
            public string Author { get; set; }
            public string PublishingCompany { get; set; }
        }
    }
}
