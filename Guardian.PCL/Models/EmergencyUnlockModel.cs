/*
 * Holds a start and an end time, plus a flag named Undefined.
 */
using System;

namespace Guardian.PCL.Models
{
    public class EmergencyUnlockModel
    {
        public DateTime InitialDate { get; set; }

        public DateTime EndDate { get; set; }

        public bool Undefined { get; set; }
    }
}
