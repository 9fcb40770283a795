/*
 * A device entry keyed by a numeric Id, with a name and vendor and product ids; constructors
 * without an id leave Id at 0, and Profile.AddDevice later assigns one.
 */
using System;

namespace telneno.InputDeviceDB
{
    public class Device : IEquatable<Device>
    {
        public int Id;
        public string Name;
        public int VendorId;
        public int ProductId;

        public Device()
        {
            Id = 0;
            Name = "";
            VendorId = 0;
            ProductId = 0;
        }

        public Device(string sName, int nVendorId, int nProductId)
        {
            Id = 0;
            Name = sName;
            VendorId = nVendorId;
            ProductId = nProductId;
        }

        public Device(int nId, string sName, int nVendorId, int nProductId)
        {
            Id = nId;
            Name = sName;
            VendorId = nVendorId;
            ProductId = nProductId;
        }

        /// <summary>
        /// All four fields must match, so the same hardware added twice under different Ids is not
        /// equal.
        /// </summary>
        public bool Equals(Device oOther)
        {
            return (Id == oOther.Id && Name == oOther.Name && VendorId == oOther.VendorId && ProductId == oOther.ProductId);
        }
    }    
}
