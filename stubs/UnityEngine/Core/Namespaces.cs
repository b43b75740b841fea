// Stand-in for the Unity engine (namespaces imported by the code but with nothing of them used): Assertions, Audio.
// An empty namespace is not carried into another assembly, so each holds an internal marker.
namespace UnityEngine.Assertions { internal static class NamespaceMarker { } }
namespace UnityEngine.Audio { internal static class NamespaceMarker { } }
