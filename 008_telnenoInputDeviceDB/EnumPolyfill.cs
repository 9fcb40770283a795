#if NETFRAMEWORK
// The generic Enum.GetName that BindingInput calls exists from .NET 5; the net48 build (for the
// tests under Mono, where 003's helper reads the registry) takes it from here.
namespace telneno.InputDeviceDB
{
    internal static class EnumPolyfill
    {
        extension(Enum)
        {
            public static string GetName<TEnum>(TEnum value) where TEnum : struct, Enum => Enum.GetName(typeof(TEnum), value);
        }
    }
}
#endif
