/*
 * Declares the abstract contract for a device's details and derives, from its model family, iOS
 * flag and version string, which content kinds, ringtones and checksum hashing it supports.
 * Subclasses supply the raw values such as names, serials, capacities, Family and Version, while
 * the capability properties read only Family, IsIosDevice and Version, so those three must be
 * available before any capability is asked for. Movie, TV show and music video support all return
 * IsSupportVideo, so overriding that one property changes all three answers.
 */
using System;
using System.Collections.Generic;
using GarviVo.Parsers.Artwork;

namespace GarviVo.IPodDevice.FileSystems
{
    /// <summary>
    /// This class defines attributes to hold device information, as well as exception holder.
    /// </summary>
    public abstract class IDeviceInfo
    {
        public abstract Exception ReadException { get; }

        public abstract string DeviceName { get; set; }

        public abstract string FirewireId { get; }

        public abstract string SerialNumber { get; }

        public abstract string DeviceColor { get; set; }

        public abstract DeviceTypeEnum DeviceType { get; set; }

        public abstract string PhoneNumber { get; set; }

        public abstract string TotalVolume { get; set; }



        public abstract string SerialNumberForHashing { get; }

        /// <summary>
        /// Family is the value nearly every capability property below switches on, so a subclass
        /// that reports the wrong family gets wrong support answers for most content kinds.
        /// </summary>
        public abstract IPodFamily Family { get; }

        public abstract int FamilyId { get; }

        public abstract List<SupportedArtworkFormat> SupportedArtworkFormats { get; }
        public abstract List<SupportedArtworkFormat> SupportedPhotoFormats { get; }
        public abstract string RawDeviceDescriptor { get; }

        public abstract string Version { get; set; }
        public abstract string ProType { get; set; }
        public abstract bool BarreyCharging { get; set; }
        public abstract long CurrentCapacity { get; set; }
        public abstract long TotalDataAvailable { get; set; }
        public abstract long TotalDataCapacity { get; set; }
        public abstract long TotalDiskCapacity { get; set; }
        public abstract long TotalSystemAvailable { get; set; }
        public abstract long TotalSystemCapacity { get; set; }
        public abstract long MobileApplicationUsage { get; set; }
        public abstract long UniqueChipID { get; set; }

        public abstract bool IsIosDevice { get; }
        public abstract bool IsSupportiPodcast { get; }
        public abstract bool IsAirSync { get; }
        public abstract bool IsSupportPlaylist { get; }
        public abstract bool IsWifiConnection { get; }
        /// <summary>
        /// True in two cases only: Nano Gen6 or Gen7 whatever their version, or an iOS device whose
        /// Version is non-null, greater than 4.0 and whose family is in the switch list; everything
        /// else, including an iOS device with a null Version, gives false.
        /// </summary>
        public bool NeedHashABChkSum {
            get {
                bool bResult = false;
                if (Family == IPodFamily.iPod_Nano_Gen6 || Family == IPodFamily.iPod_Nano_Gen7)
                {
                    bResult = true;
                }
                else if (IsIosDevice && Version != null && new Version(Version) > new Version("4.0"))
                {
                    // Unknown is listed with the named models, so an iOS device whose family was
                    // not recognised is still hashed, while iPhone_3GS is absent and gets false
                    // even on a later version, unlike in IsSupportRingtone.
                    switch (this.Family)
                        {
                            case IPodFamily.Unknown:
                            case IPodFamily.iPhone_4:
                            case IPodFamily.iPhone_4S:
                            case IPodFamily.iPhone_5:
                            case IPodFamily.iPhone_5C:
                            case IPodFamily.iPhone_5S:
                            case IPodFamily.iPad_1:
                            case IPodFamily.iPad_2:
                            case IPodFamily.The_New_iPad:
                            case IPodFamily.iPad_4:
                            case IPodFamily.iPad_Air:
                            case IPodFamily.iPad_mini:
                            case IPodFamily.iPad_mini_2:
                            case IPodFamily.iPod_Touch_4:
                            case IPodFamily.iPod_Touch_5:
                                bResult = true;
                                break;
                        }
                }
                return bResult;
            }
        }
        internal bool _isairsync = false;

        /// <summary>
        /// Matches the four Shuffle generations by family; any other family, including Unknown, is
        /// false.
        /// </summary>
        public virtual bool IsShuffle
        {
            get
            {
                if (Family == IPodFamily.iPod_Shuffle_Gen1
                    || Family == IPodFamily.iPod_Shuffle_Gen2
                    || Family == IPodFamily.iPod_Shuffle_Gen3
                    || Family == IPodFamily.iPod_Shuffle_Gen4)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// iPod Shuffle does not support the concept of video files.
        /// </summary>
        public virtual bool IsSupportVideo
        {
            get
            {
                // Only these six non-iOS families count, so Nano Gen6 has no video while Gen5 and
                // Gen7 do; any iOS device qualifies whatever its family.
                if (Family == IPodFamily.iPod_Nano_Gen3
                    || Family == IPodFamily.iPod_Nano_Gen4
                    || Family == IPodFamily.iPod_Nano_Gen5
                    || Family == IPodFamily.iPod_Nano_Gen7
                    || Family == IPodFamily.iPod_Gen5
                    || Family == IPodFamily.iPod_Classic
                    || this.IsIosDevice)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// iPod Shuffle does not support the concept of video files.
        /// </summary>
        public virtual bool IsSupportMovie
        {
            get
            {
                return IsSupportVideo;
            }
        }

        /// <summary>
        /// iPod Shuffle does not support the concept of video files.
        /// </summary>
        public virtual bool IsSupportTVShow
        {
            get
            {
                return IsSupportVideo;
            }
        }

        /// <summary>
        /// Returned for every family with no check; being virtual, a subclass can override it for a
        /// model without audiobooks.
        /// </summary>
        public virtual bool IsSupportAudioBook
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// iPod Shuffle does not support the concept of video files.
        /// </summary>
        public virtual bool IsSupportMV
        {
            get
            {
                return IsSupportVideo;
            }
        }

        /// <summary>
        /// Like IsSupportAudioBook, true for every device unless a subclass overrides it.
        /// </summary>
        public virtual bool IsSupportMusic
        {
            get
            {
                return true;
            }
        }

        public virtual bool IsSupportIBook
        {
            get
            {
                // Follows only the iOS flag; the family is not looked at.
                if (IsIosDevice)
                    return true;
                else
                    return false;
            }
        }

        public virtual bool IsSupportiTunesU
        {
            get
            {
                // Unlike IsSupportVideo, Nano Gen6 qualifies here, together with Gen7 and every
                // iOS device.
                if (this.IsIosDevice || Family == IPodFamily.iPod_Nano_Gen6 || Family == IPodFamily.iPod_Nano_Gen7)
                    return true;
                else
                    return false;
            }
        }

        public virtual bool IsSupportRingtone
        {
            get
            {
                if (IsIosDevice)
                {
                    // Only iOS devices in this family list can get ringtones; here iPhone_3GS is
                    // included but Unknown is not, the reverse of the NeedHashABChkSum list.
                    if (Family == IPodFamily.iPad_1 ||
                        Family == IPodFamily.iPad_2 ||
                        Family == IPodFamily.The_New_iPad ||
                        Family == IPodFamily.iPad_4 ||
                        Family == IPodFamily.iPad_Air ||
                        Family == IPodFamily.iPad_mini ||
                        Family == IPodFamily.iPad_mini_2 ||
                        Family == IPodFamily.iPhone_3GS ||
                        Family == IPodFamily.iPhone_4 ||
                        Family == IPodFamily.iPhone_4S ||
                        Family == IPodFamily.iPhone_5 ||
                        Family == IPodFamily.iPhone_5C ||
                        Family == IPodFamily.iPhone_5S ||
                        Family == IPodFamily.iPod_Touch_4 ||
                        Family == IPodFamily.iPod_Touch_5)
                    {
                        // System.Version compares component by component and treats a missing
                        // build as lower than 0, so "4.1" and "4.0.0" count as greater than 4.0,
                        // while "4.0" and "3.2" fall through to false.
                        if (Version != null && new Version(Version) > new Version("4.0"))
                            return true;
                    }
                }
                // Non-iOS devices, unlisted families and versions not above 4.0 all end here.
                return false;
            }
        }

        
        /// <summary>
        /// Never assigned in this class, so the base property always returns 0; a subclass must
        /// override TimeZoneOffsetFromUTC to report a real offset.
        /// </summary>
        private long _timeZoneOffsetFromUTC = 0;
        public virtual long TimeZoneOffsetFromUTC
        {
            get
            {
                return _timeZoneOffsetFromUTC;
            }
        }
    }
}
