/*
 * An app entry identified by package name and version.
 */
using System;

namespace Guardian.PCL.Models
{
    public class SystemAppModel
    {
        public string _id { get; set; }
        public string Name { get; set; }
        public string PackageName { get; set; }
        public string Version { get; set; }
        public DateTime InsertDate { get; set; }
    }
}
