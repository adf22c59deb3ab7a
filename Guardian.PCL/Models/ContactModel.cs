/*
 * Holds one contact-form message: the sender's name, email and phone, the subject, the text and
 * the insert time.
 */
using System;

namespace Guardian.PCL.Models
{
    public class ContactModel
    {
        public string _id { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public string Phone { get; set; }

        public string Subject { get; set; }

        public string Message { get; set; }

        public DateTime InsertDate { get; set; }
    }
}
