/*
 * Debug-time helpers that format, enumerate or serialize values. Every method carries
 * [Conditional("DEBUG")], so a call, including evaluation of its arguments, is removed from any
 * caller compiled without the DEBUG symbol; in such builds nothing here runs. None of the methods
 * returns a value.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Text;

namespace Dev.Base
{
    /// <summary>
    /// Retrieve information regarding an object instance based on
    /// the Debug based methods. Only works in DEBUG compilation mode.
    /// </summary>
    public static class MDebug
	{
        [Conditional("DEBUG")]
        public static void Fail(string sMessageFormat, params object[] aoParams)
        {
            // Occurence of a debug hit
            string.Format(sMessageFormat, aoParams);
        }
   
        #region Binary
        [Conditional("DEBUG")]
        public static void PrintDictionary(IDictionary iDict)
        {
            // Enumerating a null dictionary throws NullReferenceException; unlike the serializing
            // methods, nothing here catches it.
            foreach (DictionaryEntry oEntry in iDict)
            {
            }
        }
        #endregion

        #region Binary
        [Conditional("DEBUG")]
        public static void PrintDictionary<K, V>( IDictionary<K, V> iDict )                               
        {
            foreach (KeyValuePair<K, V> oEntry in iDict)
            {
            }
        }
        #endregion

        #region Binary
        [Conditional("DEBUG")]
        public static void PrintCollection(IEnumerable iColl)
        {
            foreach ( object oObj in iColl )
            {
            }
        }
        #endregion

        #region Binary
        [Conditional("DEBUG")]
        public static void PrintXml(object oObjectToDebug)
        {
            try
            {
                StringWriter oWriter = new StringWriter(new StringBuilder());
                // XmlSerializer needs a public type with a parameterless constructor; such
                // failures, and a null argument at GetType, land in the empty catch.
                XmlSerializer oSerializer = new XmlSerializer(oObjectToDebug.GetType());
                oSerializer.Serialize(oWriter, oObjectToDebug);
            }
            catch ( Exception )
            {        }
        }
        #endregion


        #region Binary
        [Conditional("DEBUG")]
        public static void PrintBin(object oObjectToDebug)
        {
            try
            {
                MemoryStream memStream = new MemoryStream();
                BinaryFormatter oFormatter = new BinaryFormatter();
                // BinaryFormatter throws SerializationException for types not marked
                // [Serializable]; the catch below swallows it.
                oFormatter.Serialize(memStream, oObjectToDebug);
            }
            catch ( Exception )
            {
            }
        }
        #endregion

        #region Binary
        [Conditional("DEBUG")]
        public static void PrintBin(byte[] aoData)
        {
            // Capacity matches the input since each byte adds exactly one character; a null array
            // throws here.
            StringBuilder oString = new StringBuilder(aoData.Length);

            foreach (byte oByte in aoData)
            {
                // Bytes 0 to 30 print as '.', and the rest are cast straight to a char, so 0x0A
                // gives '.' and 0x41 gives 'A'.
                if (oByte < 31)
                    oString.Append('.');
                else
                    oString.Append((char)oByte);
            }
        }
        #endregion
    }
}
