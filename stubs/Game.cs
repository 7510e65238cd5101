// Stand-in for the game's environment classes, which can't be had here: only the members that
// the plug-in reads, writes and patches, in the global namespace as the plug-in names them.
using System.Runtime.CompilerServices;
using UnityEngine;

public class EnvSetup
{
    public string m_name;
    public float m_sunAngle;
    public Color m_sunColorMorning;
    public Color m_sunColorDay;
    public Color m_sunColorEvening;
    public Color m_sunColorNight;
    public Color m_fogColorMorning;
    public Color m_fogColorDay;
    public Color m_fogColorEvening;
    public Color m_fogColorNight;
}

public class EnvMan
{
    // Not inlined, so that a Harmony prefix always runs before it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InitializeEnvironment(EnvSetup env)
    {
        // The game builds the environment from env here.
    }
}
