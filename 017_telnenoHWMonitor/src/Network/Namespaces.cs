// The network layer's types are in telneno.HWMonitor, where all their callers see them; these are
// the names under which some callers import the layer.
namespace telneno.HWMonitor.Network { }
namespace telneno.HWMonitor.Networking.Communication { }
namespace HWMonitor.Network { }
namespace HWMonitor.Network.Message { }
