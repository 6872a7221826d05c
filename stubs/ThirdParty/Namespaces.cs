// Stands in for DOTween, MasterAudio, PoolManager, Google Mobile Ads and SocialPlatforms: src/ imports these namespaces but uses none of their types.
namespace DG.Tweening { internal static class Imported { } }
namespace DarkTonic.MasterAudio { internal static class Imported { } }
namespace PathologicalGames { internal static class Imported { } }
namespace GoogleMobileAds { internal static class Imported { } }
namespace GoogleMobileAds.Api { internal static class Imported { } }
namespace SocialPlatforms { internal static class Imported { } }
