// The types of the HWMonitor model and its network layer are in telneno.HWMonitor, where all their
// callers see them; these are the other names under which callers import them. A namespace without
// types is not written to an assembly, so each project whose files import one of these names
// compiles this file too.
namespace telneno.HWMonitor.Network { }
namespace telneno.HWMonitor.Networking.Communication { }
namespace telneno.HWMonitor.Enumerations { }
namespace HWMonitor.Network { }
namespace HWMonitor.Network.Message { }
