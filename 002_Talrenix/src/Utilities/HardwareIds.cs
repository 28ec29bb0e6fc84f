/*
 * Reads hardware and operating system properties through WMI queries and turns each into an
 * identifier string. Each Get...Ids method queries one WMI class, skips instances whose property
 * is null, and formats the value through GetPropID, which calls EncryptHash.PropToString. GetHashs
 * then maps such strings through Encrypt on the shared _hshValid instance, giving one result per
 * input in the same order. That shared instance is the only state kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Management;


namespace Talrenix.Utilities
{
    public class HardwareIDs
    {
        /// <summary>
        /// Shared by every hashing call and by the sound-device entry below; created once from a
        /// constant key when the type is initialized.
        /// </summary>
        private static EncryptHash _hshValid = new EncryptHash("YOUR_HASH_KEY_HERE");

        public static List<string> GetHashs( List<string> lstIDs )
        {
            List<string> lstRet = new List<string>();

            foreach ( string sPropID in lstIDs )
                lstRet.Add( GetPropHash( sPropID ) );

            return lstRet;
        }

        public static List<string> GetProcessorIds()
        {
            List<string> lstRet = new List<string>();

            SelectQuery query = new SelectQuery( "Win32_Processor" );
            ManagementObjectSearcher MOS = new ManagementObjectSearcher( query );

            // A machine with several processors can give several entries, and the list is empty
            // when no instance has a ProcessorId.
            foreach ( ManagementObject MO in MOS.Get() )
                if ( MO.GetPropertyValue( "ProcessorId" ) != null )
                    lstRet.Add(GetPropID(MO, "ProcessorId"));
            
            return lstRet;
        }

        public static List<string> GetManufBoardIds()
        {
            List<string> lstRet = new List<string>();

            SelectQuery query = new SelectQuery( "Win32_BaseBoard" );
            ManagementObjectSearcher MOS = new ManagementObjectSearcher( query );

            // Each board adds up to two entries, Manufacturer before Product, and either is left
            // out when null.
            foreach ( ManagementObject MO in MOS.Get() )
            {
                if ( MO.GetPropertyValue( "Manufacturer" ) != null )
                    lstRet.Add(GetPropID(MO, "Manufacturer"));
                if ( MO.GetPropertyValue( "Product" ) != null )
                    lstRet.Add(GetPropID(MO, "Product"));
            }
            return lstRet;
        }

        public static List<string> GetNetworkCardIds()
        {
            List<string> lstRet = new List<string>();

            SelectQuery query = new SelectQuery( "Win32_NetworkAdapter" );
            ManagementObjectSearcher MOS = new ManagementObjectSearcher( query );

            // Only adapters whose PNPDeviceID contains "PCI" and that report a MAC address are
            // used; all others are skipped.
            foreach ( ManagementObject MO in MOS.Get() )
                if ( MO.GetPropertyValue( "PNPDeviceID" ) != null &&
                    MO.GetPropertyValue("PNPDeviceID").ToString().Contains("PCI") &&
                    MO.GetPropertyValue("MACAddress") != null )
                    lstRet.Add(GetPropID(MO, "MACAddress", 9));

            return lstRet;
        }

        public static List<string> GetSoundDevIds()
        {
            List<string> lstRet = new List<string>();

            SelectQuery query = new SelectQuery( "Win32_SoundDevice" );
            ManagementObjectSearcher MOS = new ManagementObjectSearcher( query );

            foreach (ManagementObject MO in MOS.Get())
                if (MO.GetPropertyValue("DeviceID") != null)
                    lstRet.Add(GetPropID(MO, "DeviceID"));

            // Unlike the other queries this one never returns an empty list: with no sound device
            // it adds one fixed entry built with Encrypt rather than PropToString.
            if (lstRet.Count == 0)
                lstRet.Add(_hshValid.Encrypt("DeviceID", "No Sound Card Installed"));

            return lstRet;
        }

        public static List<string> GetOSIds()
        {
            List<string> lstRet = new List<string>();

            SelectQuery query = new SelectQuery( "Win32_OperatingSystem" );
            ManagementObjectSearcher MOS = new ManagementObjectSearcher( query );

            foreach ( ManagementObject MO in MOS.Get() )
                if ( MO.GetPropertyValue( "Caption" ) != null )
                    lstRet.Add(GetPropID(MO, "Caption"));

            return lstRet;
        }

        public static List<string> GetOSSns()
        {
            List<string> lstRet = new List<string>();

            SelectQuery query = new SelectQuery( "Win32_OperatingSystem" );
            ManagementObjectSearcher MOS = new ManagementObjectSearcher( query );

            foreach ( ManagementObject MO in MOS.Get() )
                if ( MO.GetPropertyValue( "SerialNumber" ) != null )
                    lstRet.Add(GetPropID(MO, "SerialNumber"));

            return lstRet;
        }

        private static string GetPropID( ManagementObject objInst, string PropName )
        {
            // Calling ToString on a null property value throws NullReferenceException, so every
            // caller checks the property for null first.
            return EncryptHash.PropToString( PropName, objInst.GetPropertyValue( PropName ).ToString() );
        }

        private static string GetPropID( ManagementObject objInst, string PropName, int MaxLen )
        {
            return EncryptHash.PropToString( PropName, objInst.GetPropertyValue( PropName ).ToString().Substring( 0, MaxLen ) );
        }

        private static string GetPropHash(ManagementObject objInst, string PropName)
        {
            return _hshValid.Encrypt(PropName, objInst.GetPropertyValue(PropName).ToString());
        }

        private static string GetPropHash(ManagementObject objInst, string PropName, int MaxLen)
        {
            return _hshValid.Encrypt(PropName, objInst.GetPropertyValue(PropName).ToString().Substring(0, MaxLen));
        }

        private static string GetPropHash(string sPropID)
        {
            return _hshValid.Encrypt(sPropID);
        }

    }
}
