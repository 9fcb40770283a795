/*
 * Converts loosely typed values into concrete types without throwing. Each converter first checks
 * IsNull, then tries one System.Convert call or cast, and swallows any exception. So null, DBNull,
 * unparsable and out-of-range input all yield the same type-specific fallback: an empty string,
 * null, DateTime.MinValue, zero or false. Callers therefore cannot tell a stored zero from a
 * failed conversion.
 */
using System;

namespace Dev.Base
{
	/// <summary>
	/// Convert generic and custom types to other
	/// </summary>
	public static class MConvert
	{
        public static bool IsNull(object value)
        {
            // Treats both a null reference and DBNull.Value as missing; every converter below
            // relies on this check.
            return value == null || Convert.IsDBNull(value);
        }

		#region string
		public static string ToString(object value)
		{
			string str = string.Empty;
			try
			{
				if ( !MConvert.IsNull(value) )
					str = value.ToString();
			}
			catch
			{}	

			return str;
		}

		/// <summary>
		/// Returns sNullValue for null or DBNull, or if the value's ToString throws; an empty
		/// string from ToString is returned as is.
		/// </summary>
		public static string ToString(object value, string sNullValue)
		{
			string str = sNullValue;
			try
			{
				if ( !MConvert.IsNull(value) )
					str = value.ToString();
			}
			catch
			{}	

			return str;
		}
		#endregion 

		#region binary
		public static byte[] ToBinary(object value)
		{
            byte[] Blob = null;

			try
			{
                // A plain cast, not a conversion: anything other than a byte array throws
                // InvalidCastException, which is caught, giving null.
                if (!MConvert.IsNull(value))
                    Blob = (byte[])value;
			}
			catch
			{}	

			return Blob;
		}
		#endregion

		#region DateTime
        public static DateTime ToDateTime(object value)
		{
            DateTime dt = DateTime.MinValue;
			try
			{
				if ( !MConvert.IsNull(value) )
					dt = Convert.ToDateTime (value);
			}
			catch
			{}	

			return dt;
		}
		#endregion 

        #region integer
		public static int ToInt(object value)
		{
			int i = 0;
			try
			{
				// Convert.ToInt32 rounds doubles to even, so 2.5 gives 2 and 3.5 gives 4; the
				// string "2.5" fails to parse and yields 0.
				if ( !MConvert.IsNull(value) )
					i = Convert.ToInt32 (value);
			}
			catch
			{}	

			return i;
		}
        #endregion 

        #region integer 64bits
        public static long ToLong(object value)
        {
            long i = 0;
            try
            {
                if (!MConvert.IsNull(value))
                    i = Convert.ToInt64(value);
            }
            catch
            {
            }

            return i;
        }
        #endregion 

        #region short integer 16bits
        public static short ToShort(object value)
		{
			short i = 0;
			try
			{
				if ( !MConvert.IsNull(value) )
					i = Convert.ToInt16 (value);
			}
			catch
			{}	

			return i;
		}
		#endregion 

        #region byte integer 8bits
        public static byte ToByte(object value)
        {
            byte i = 0;
            try
            {
                // Values outside 0 to 255 raise OverflowException, so 300 yields 0 rather than a
                // clipped 255.
                if (!MConvert.IsNull(value))
                    i = Convert.ToByte(value);
            }
            catch
            { }

            return i;
        }
		public static decimal ToDecimal(object value)
		{
			decimal dec = 0;
			try
			{
				if ( !MConvert.IsNull(value) )
					dec = Convert.ToDecimal (value);
			}
			catch
			{}	

			return dec;
		}

        public static decimal? ToNullableDecimal(object value)
        {
            decimal? dec = null;
            try
            {
                if (!MConvert.IsNull(value))
                    dec = Convert.ToDecimal(value);
            }
            catch
            { }

            return dec;
        }
		#endregion 

		#region Boolean
		public static bool ToBool(object value)
		{
            bool ret = false;
            try
            {
                // Numbers convert with nonzero as true; strings must read "True" or "False", so
                // the string "1" throws and gives false.
                if (!MConvert.IsNull(value))
                    ret = Convert.ToBoolean(value);
            }
            catch
            {
            }

            return ret;
        }

        public static float ToFloat(object value)
        {
            float fValue = 0;

            try
            {
                if (!MConvert.IsNull(value))
                    fValue = Convert.ToSingle(value);
            }
            catch { }


            return fValue;
        }

        public static double ToDouble(object value)
        {
            double dValue = 0;

            try
            {
                if (!MConvert.IsNull(value))
                    dValue = Convert.ToDouble(value);
            }
            catch { }


            return dValue;
        }
        #endregion 
    }
}
