// Short example of the common library: encrypts a text with a password and back (MSecurity), and
// reports a wrong password through the central error handler (Dev.Base.MError).
// Usage: TelnenoExample TEXT PASSWORD
using Dev.Base;
using telneno;

MError.RegisterHandler(oArgs => Console.WriteLine($"error in {oArgs.Method.MethodName}: {oArgs.Message} ({oArgs.Exception?.GetType().Name})"));

string sCipher = MSecurity.EncryptText(args[0], args[1]);
Console.WriteLine($"encrypted: {sCipher}");
Console.WriteLine($"decrypted: {MSecurity.DecryptText(sCipher, args[1])}");

try {
    MSecurity.DecryptText(sCipher, args[1] + "?");
} catch (Exception e) {
    MError.Process(e, "cannot decrypt with another password");
}
