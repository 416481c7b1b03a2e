// Held as .cs.pending until TrafficManager compiles (includefix brings it in then).
public static partial class DebugSettings
{
    // The traffic the debug menu sets; used in place of the race's own when OverwriteTrafficDensity is on.
    public static TrafficManager.TrafficLevel TrafficDensity = TrafficManager.TrafficLevel.LIGHT;
}
