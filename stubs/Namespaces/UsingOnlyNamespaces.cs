// Stand-in for namespaces the code imports but never uses a type of (Fabric, FullInspector, Optimized ScrollView Adapter, PlayFab internals): empty declarations so the using lines compile.
// An empty namespace is not carried into another assembly, so each holds an internal marker.
namespace Fabric { internal static class NamespaceMarker { } }
namespace FullInspector { internal static class NamespaceMarker { } }
namespace Com.TheFallenGames.OSA.DataHelpers { internal static class NamespaceMarker { } }
namespace PlayFab.Internal { internal static class NamespaceMarker { } }
namespace PlayFab.Public { internal static class NamespaceMarker { } }
