// Stands in for MiniJSON, JsonFx.Json, Pathfinding.Serialization.JsonFx and Json: src/ imports these namespaces but uses none of their types.
namespace MiniJSON { internal static class Imported { } }
namespace JsonFx.Json { internal static class Imported { } }
namespace Pathfinding.Serialization.JsonFx { internal static class Imported { } }
namespace Json { internal static class Imported { } }
