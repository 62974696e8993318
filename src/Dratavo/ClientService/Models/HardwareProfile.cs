/*
 * Describes a client computer's operating system, RAM, CPU, GPU, monitors, sound and disks as flat
 * DataContract fields grouped by component prefix.
 */
using System;
using System.Runtime.Serialization;

namespace Dratavo.ClientService.Models
{
    [DataContract]
    public class HardwareProfile
    {
        #region Properties

        /// <summary>
        /// UserID has no DataMember, so it is left out of the serialized data and stays 0 on a
        /// deserialized profile until something assigns it.
        /// </summary>
        public Int32 UserID { get; set; }

        [DataMember]
        public String ComputerName { get; set; }

        [DataMember]
        public String LanguageName { get; set; }

        [DataMember]
        public Boolean IsLaptop { get; set; }

        [DataMember]
        public String DirectXVersionName { get; set; }

        [DataMember]
        public String OSVersionName { get; set; }

        [DataMember]
        public Boolean OSIs64Bit { get; set; }

        [DataMember]
        public String OSServicePackName { get; set; }

        /// <summary>
        /// The OS version is split into four separately sent integers: major, major revision, minor
        /// and minor revision.
        /// </summary>
        [DataMember]
        public Int32 OSVersionMajor { get; set; }

        [DataMember]
        public Int32 OSVersionMajorRevision { get; set; }

        [DataMember]
        public Int32 OSVersionMinor { get; set; }

        [DataMember]
        public Int32 OSVersionMinorRevision { get; set; }

        [DataMember]
        public String RamManufacturerName { get; set; }

        [DataMember]
        public String RamTypeName { get; set; }

        /// <summary>
        /// Sizes and frequencies here and below are plain Int32 values, and the contract states no
        /// unit for them.
        /// </summary>
        [DataMember]
        public Int32 RamSize { get; set; }

        [DataMember]
        public Int32 RamFrequency { get; set; }

        [DataMember]
        public String CpuManufacturerName { get; set; }

        [DataMember]
        public String CpuDescription { get; set; }

        [DataMember]
        public Int32 CpuFrequency { get; set; }

        /// <summary>
        /// The CPU, GPU, monitor and disk counts are Byte values, so each is limited to the range 0
        /// through 255.
        /// </summary>
        [DataMember]
        public Byte CpuCount { get; set; }

        [DataMember]
        public String GpuManufacturerName { get; set; }

        [DataMember]
        public String GpuDescription { get; set; }

        [DataMember]
        public String GpuDriverName { get; set; }

        [DataMember]
        public String GpuDriverVersionName { get; set; }

        /// <summary>
        /// The driver date is a non-nullable DateTime, so an unknown date can only be carried as
        /// some placeholder value such as DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime GpuDriverDate { get; set; }

        [DataMember]
        public Int32 GpuMemorySize { get; set; }

        [DataMember]
        public Byte GpuCount { get; set; }

        [DataMember]
        public String MonitorDescription { get; set; }

        [DataMember]
        public Int32 MonitorResolutionWidth { get; set; }

        [DataMember]
        public Int32 MonitorResolutionHeight { get; set; }

        [DataMember]
        public Byte MonitorCount { get; set; }

        [DataMember]
        public Boolean SoundIsPresent { get; set; }

        [DataMember]
        public String SoundDescription { get; set; }

        [DataMember]
        public Boolean SoundIsPci { get; set; }

        [DataMember]
        public Boolean SoundIsHwAccel { get; set; }

        [DataMember]
        public Byte HDDCount { get; set; }

        [DataMember]
        public Int32 HDDTotalSpace { get; set; }

        [DataMember]
        public Int32 HDDFreeSpace { get; set; }

        #endregion
    }
}
