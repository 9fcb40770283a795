// Short example of the licensing library: prints this machine's identification XML, the device id
// generated from it, and the additional data.
using telneno.Licensing;

string sIdentification = MachineIdentification.GetMachineIdentification();
Console.WriteLine(sIdentification);
Console.WriteLine(GenerateUdid.Generate(sIdentification));
Console.WriteLine(MachineIdentification.GetAdditionalData());
