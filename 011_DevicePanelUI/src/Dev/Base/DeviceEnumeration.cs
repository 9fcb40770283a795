using System;
using System.Collections.Generic;
using System.Management;

namespace Dev.Base
{
	public static class DeviceEnumeration
	{
      /// <summary>
      /// Get a list of USB devices connected based on their ID
      /// </summary>
      /// <param name="sDeviceId">USB Device ID</param>
      /// <returns></returns>
      public static List<string> GetConnectedDevices(string sDeviceId)
      {
         List<string> oDevices = new List<string>();

         // get the whole set WMI objects once to minimize WMI calls to one
         var oAllDevices = new ManagementObjectSearcher("Select * from Win32_PnPEntity").Get();
         foreach ( ManagementObject oObject in oAllDevices )
         {
            var value = oObject.GetPropertyValue("DeviceID").ToString();
            // This is a case-sensitive prefix match on the PnP DeviceID. The list collects the
            // devices' Name values, not their IDs, and is empty when nothing matches.
            if ( value != null && value.StartsWith(sDeviceId) )
               oDevices.Add(oObject.GetPropertyValue("Name").ToString());
         }

         return oDevices;
      }
   }
}
