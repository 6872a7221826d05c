// Stands in for NGUI's AnimationOrTween namespace: src/ imports it but uses none of its types.
namespace AnimationOrTween { internal static class Imported { } }
