// Stand-in for the licensing attribute of OpenNETCF.ComponentModel that
// src/OpenNETCF/ComponentModel/BackgroundWorker.cs reads.
using System;

namespace OpenNETCF.ComponentModel
{
    public enum LicenseResourceType { }

    [AttributeUsage(AttributeTargets.Class)]
    public class LicenseProviderAttribute : Attribute
    {
        public Type LicenseProvider { get; set; }
        public LicenseResourceType ResourceType { get; set; }
    }
}
