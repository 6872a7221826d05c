// Stands in for UnityEngine.UI and UnityEngine.SceneManagement: src/ imports these namespaces but uses none of their types.
namespace UnityEngine.UI { internal static class Imported { } }
namespace UnityEngine.SceneManagement { internal static class Imported { } }
