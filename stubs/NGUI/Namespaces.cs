// Stands in for NGUI's AnimationOrTween namespace: src/ imports it and uses none of its types.
namespace AnimationOrTween { internal static class Imported { } }
