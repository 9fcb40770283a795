/*
 * Declares two enums: .NET Framework versions tagged with Description version strings, and a
 * choice between SHA-512 and MD5 hashing.
 */
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.BZip2;
using System.ServiceProcess;
using System.Management;
using System;
using System.Net.NetworkInformation;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.IO.Compression;
using System.DirectoryServices;
using System.ComponentModel;
using System.DirectoryServices.AccountManagement;
using System.Text.Json.Serialization;
using System.Text.Json;

namespace telneno;

/// <summary>
/// Values are the version times 100, e.g. v4.5 is 450; the Client and Full variants of v4.0 take
/// 401 and 402.
/// </summary>
public enum eFramework
{
    [Description("v2.0")]
    V20 = 200,  //  (.Net Framework, Version=v2.0 or v3.0 or .NET Core...)
    [Description("v3.0")]
    V30 = 300,
    [Description("v3.5")]
    V35 = 350,
    [Description("v4.0")]
    V4 = 400,
    [Description("v4.0 Client")]
    V4Client = 401,
    [Description("v4.0 Full")]
    V4Full = 402,
    [Description("v4.5")]
    V45 = 450,
    [Description("v4.5.1")]
    V451 = 451,
    /// <summary>
    /// Other is -1 and has no Description, so it sorts below every named version.
    /// </summary>
    Other = -1
}

public enum eHashType
{
    Sha512 = 1,
    Md5 = 2
}
