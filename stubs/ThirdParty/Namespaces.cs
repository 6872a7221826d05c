// Stands in for DOTween, MasterAudio, PoolManager and Google Mobile Ads: src/ imports these namespaces but uses none of their types.
namespace DG.Tweening { internal static class Imported { } }
namespace DarkTonic.MasterAudio { internal static class Imported { } }
namespace PathologicalGames { internal static class Imported { } }
namespace GoogleMobileAds.Api { internal static class Imported { } }
