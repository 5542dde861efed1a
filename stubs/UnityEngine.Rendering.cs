// Stand-in for the Unity engine's rendering enums that are asked for.
namespace UnityEngine.Rendering;

public enum ShadowCastingMode { Off, On, ShadowsOnly = 3 }
public enum LightProbeUsage { Off }
public enum ReflectionProbeUsage { Off }
public enum CompareFunction { LessEqual = 4 }
