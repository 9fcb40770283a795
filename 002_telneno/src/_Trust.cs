/*
 * Declares enums for signature-trust checks: launch context, revocation scope, verification state
 * actions, UI display choices and the kind of object checked.
 */
namespace telneno;

using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

enum UIContext
{
    Execute,    //  initiated from a browser
    Install     //  installed on the disk
}

enum RevocationCheckFlags
{
    None,
    WholeChain
}

enum StateAction
{
    Ignore,
    Verify,
    Close,
    AutoCache,
    AutoCacheFlush
}

/// <summary>
/// Numbering starts at 1, so a default zero value matches no member.
/// </summary>
enum UiChoice
{
    All = 1,
    NoUI,
    NoBad,
    NoGood
}

enum UnionChoice
{
    File = 1,
    Catalog,
    Blob,
    Signer,
    Cert
}
