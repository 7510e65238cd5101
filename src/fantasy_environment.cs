/*
 * Recolors the game's environments from user configuration. On load, Awake binds one sun-height
 * entry and twenty-four color-channel entries, clamps each into range, and only then applies the
 * Harmony patches in the assembly. The nested patch runs before EnvMan.InitializeEnvironment and
 * picks a recoloring from the setup's m_name: "Crypt" gets fixed crypt colors, "Misty" gets the
 * configured colors with swamp fog laid over them, and any other name gets the configured colors.
 * Every branch then sets the sun angle from config. The entries are static fields shared by Awake
 * and the patch, so they must be bound before any environment is initialized.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace MelteVia
{
    /// <summary>
    /// BepInPlugin registers the class with BepInEx under the GUID, name and version constants
    /// below, and BepInProcess limits loading to the valheim.exe process.
    /// </summary>
    [BepInPlugin(modGUID, modName, modVersion)]
    [BepInProcess("valheim.exe")]
    

    public class fantasy_environment : BaseUnityPlugin
    {
        /// <summary>
        /// The GUID serves two purposes: it is the plugin identity in the attribute above and the
        /// Harmony instance id on the field below.
        /// </summary>
        private const string modGUID = "MelteVia.fantasy_environment";
        private const string modName = "Fantasy Environment";
        private const string modVersion = "0.0.1.0";
        /// <summary>
        /// Created per plugin instance; its patches are applied only at the end of Awake, after
        /// every config entry is bound and clamped.
        /// </summary>
        private readonly Harmony _harmony = new Harmony(modGUID);
        ////// Configuration Options
        private static BepInEx.Configuration.ConfigEntry<float> p_sunPosition;
        /// <summary>
        /// Each color channel has its own entry, named by time of day (morning, evening, night),
        /// target (sun or fog) and channel. Red, green and blue are stored on a 0-255 scale and
        /// divided by 255 in envNormal, while alpha is stored directly on Unity's 0-1 scale.
        /// </summary>
        private static BepInEx.Configuration.ConfigEntry<float> p_morningSunColor_Red;
        private static BepInEx.Configuration.ConfigEntry<float> p_morningSunColor_Green;
        private static BepInEx.Configuration.ConfigEntry<float> p_morningSunColor_Blue;
        private static BepInEx.Configuration.ConfigEntry<float> p_morningSunColor_Alpha;
        private static BepInEx.Configuration.ConfigEntry<float> p_morningFogColor_Red;
        private static BepInEx.Configuration.ConfigEntry<float> p_morningFogColor_Green;
        private static BepInEx.Configuration.ConfigEntry<float> p_morningFogColor_Blue;
        private static BepInEx.Configuration.ConfigEntry<float> p_morningFogColor_Alpha;
        private static BepInEx.Configuration.ConfigEntry<float> p_eveningSunColor_Red;
        private static BepInEx.Configuration.ConfigEntry<float> p_eveningSunColor_Green;
        private static BepInEx.Configuration.ConfigEntry<float> p_eveningSunColor_Blue;
        private static BepInEx.Configuration.ConfigEntry<float> p_eveningSunColor_Alpha;
        private static BepInEx.Configuration.ConfigEntry<float> p_eveningFogColor_Red;
        private static BepInEx.Configuration.ConfigEntry<float> p_eveningFogColor_Green;
        private static BepInEx.Configuration.ConfigEntry<float> p_eveningFogColor_Blue;
        private static BepInEx.Configuration.ConfigEntry<float> p_eveningFogColor_Alpha;
        private static BepInEx.Configuration.ConfigEntry<float> p_nightSunColor_Red;
        private static BepInEx.Configuration.ConfigEntry<float> p_nightSunColor_Green;
        private static BepInEx.Configuration.ConfigEntry<float> p_nightSunColor_Blue;
        private static BepInEx.Configuration.ConfigEntry<float> p_nightSunColor_Alpha;
        private static BepInEx.Configuration.ConfigEntry<float> p_nightFogColor_Red;
        private static BepInEx.Configuration.ConfigEntry<float> p_nightFogColor_Green;
        private static BepInEx.Configuration.ConfigEntry<float> p_nightFogColor_Blue;
        private static BepInEx.Configuration.ConfigEntry<float> p_nightFogColor_Alpha;

        /// <summary>
        /// Runs once when BepInEx loads the plugin. Every Bind call is followed by two clamps, an
        /// upper bound and then a lower bound, and each clamped result is written back to the
        /// entry's Value, so later reads in the patch see only in-range numbers.
        /// </summary>
        void Awake()
        {
            // Default height 80. It is clamped to 1..90, so a configured 0 or a negative value
            // becomes 1, and 120 becomes 90.
            p_sunPosition = Config.Bind<float>("Sun Position", "sunPosition", 80, "Vertical sun position 90 is overhead and 0 is on the horizon");
            p_sunPosition.Value = (float)(p_sunPosition.Value) > 90 ? 90 : p_sunPosition.Value;
            p_sunPosition.Value = (float)(p_sunPosition.Value) < 1 ? 1 : p_sunPosition.Value;
            
            // Color channels are clamped to 1..255 rather than 0..255, so a configured 0 reads
            // back as 1 and 300 reads back as 255.
            p_morningSunColor_Red = Config.Bind<float>("Morning Colors", "p_morningSunColor_Red", 200, "Red: 0-255");
            p_morningSunColor_Red.Value = (float)(p_morningSunColor_Red.Value) > 255 ? 255 : p_morningSunColor_Red.Value;
            p_morningSunColor_Red.Value = (float)(p_morningSunColor_Red.Value) < 1 ? 1 : p_morningSunColor_Red.Value;

            p_morningSunColor_Green = Config.Bind<float>("Morning Colors", "p_morningSunColor_Green", 160, "Green: 0-255");
            p_morningSunColor_Green.Value = (float)(p_morningSunColor_Green.Value) > 255 ? 255 : p_morningSunColor_Green.Value;
            p_morningSunColor_Green.Value = (float)(p_morningSunColor_Green.Value) < 1 ? 1 : p_morningSunColor_Green.Value;

            p_morningSunColor_Blue = Config.Bind<float>("Morning Colors", "p_morningSunColor_Blue", 10, "Blue: 0-255");
            p_morningSunColor_Blue.Value = (float)(p_morningSunColor_Blue.Value) > 255 ? 255 : p_morningSunColor_Blue.Value;
            p_morningSunColor_Blue.Value = (float)(p_morningSunColor_Blue.Value) < 1 ? 1 : p_morningSunColor_Blue.Value;

            // Alpha channels are clamped to 0..1 with a lower bound of 0, unlike the color
            // channels: -0.2 becomes 0 and 1.5 becomes 1.
            p_morningSunColor_Alpha = Config.Bind<float>("Morning Colors", "p_morningSunColor_Alpha", 1, "Alpha/Opacity: 0-1");
            p_morningSunColor_Alpha.Value = (float)(p_morningSunColor_Alpha.Value) > 1 ? 1 : p_morningSunColor_Alpha.Value;
            p_morningSunColor_Alpha.Value = (float)(p_morningSunColor_Alpha.Value) < 0 ? 0 : p_morningSunColor_Alpha.Value;

            p_morningFogColor_Red = Config.Bind<float>("Morning Colors", "p_morningFogColor_Red", 255, "Red: 0-255");
            p_morningFogColor_Red.Value = (float)(p_morningFogColor_Red.Value) > 255 ? 255 : p_morningFogColor_Red.Value;
            p_morningFogColor_Red.Value = (float)(p_morningFogColor_Red.Value) < 1 ? 1 : p_morningFogColor_Red.Value;

            p_morningFogColor_Green = Config.Bind<float>("Morning Colors", "p_morningFogColor_Green", 80, "Green: 0-255");
            p_morningFogColor_Green.Value = (float)(p_morningFogColor_Green.Value) > 255 ? 255 : p_morningFogColor_Green.Value;
            p_morningFogColor_Green.Value = (float)(p_morningFogColor_Green.Value) < 1 ? 1 : p_morningFogColor_Green.Value;

            p_morningFogColor_Blue = Config.Bind<float>("Morning Colors", "p_morningFogColor_Blue", 1, "Blue: 0-255");
            p_morningFogColor_Blue.Value = (float)(p_morningFogColor_Blue.Value) > 255 ? 255 : p_morningFogColor_Blue.Value;
            p_morningFogColor_Blue.Value = (float)(p_morningFogColor_Blue.Value) < 1 ? 1 : p_morningFogColor_Blue.Value;

            // The fog alpha defaults (0.5 morning, 0.5 evening, 0.8 night) differ from the sun
            // alpha defaults, which are all 1.
            p_morningFogColor_Alpha = Config.Bind<float>("Morning Colors", "p_morningFogColor_Alpha", 0.5f, "Alpha/Opacity: 0-1");
            p_morningFogColor_Alpha.Value = (float)(p_morningFogColor_Alpha.Value) > 1 ? 1 : p_morningFogColor_Alpha.Value;
            p_morningFogColor_Alpha.Value = (float)(p_morningFogColor_Alpha.Value) < 0 ? 0 : p_morningFogColor_Alpha.Value;

            p_eveningSunColor_Red = Config.Bind<float>("Evening Colors", "p_eveningSunColor_Red", 140, "Red: 0-255");
            p_eveningSunColor_Red.Value = (float)(p_eveningSunColor_Red.Value) > 255 ? 255 : p_eveningSunColor_Red.Value;
            p_eveningSunColor_Red.Value = (float)(p_eveningSunColor_Red.Value) < 1 ? 1 : p_eveningSunColor_Red.Value;

            p_eveningSunColor_Green = Config.Bind<float>("Evening Colors", "p_eveningSunColor_Green", 1, "Green: 0-255");
            p_eveningSunColor_Green.Value = (float)(p_eveningSunColor_Green.Value) > 255 ? 255 : p_eveningSunColor_Green.Value;
            p_eveningSunColor_Green.Value = (float)(p_eveningSunColor_Green.Value) < 1 ? 1 : p_eveningSunColor_Green.Value;

            p_eveningSunColor_Blue = Config.Bind<float>("Evening Colors", "p_eveningSunColor_Blue", 135, "Blue: 0-255");
            p_eveningSunColor_Blue.Value = (float)(p_eveningSunColor_Blue.Value) > 255 ? 255 : p_eveningSunColor_Blue.Value;
            p_eveningSunColor_Blue.Value = (float)(p_eveningSunColor_Blue.Value) < 1 ? 1 : p_eveningSunColor_Blue.Value;

            p_eveningSunColor_Alpha = Config.Bind<float>("Evening Colors", "p_eveningSunColor_Alpha", 1, "Alpha/Opacity: 0-1");
            p_eveningSunColor_Alpha.Value = (float)(p_eveningSunColor_Alpha.Value) > 1 ? 1 : p_eveningSunColor_Alpha.Value;
            p_eveningSunColor_Alpha.Value = (float)(p_eveningSunColor_Alpha.Value) < 0 ? 0 : p_eveningSunColor_Alpha.Value;

            p_eveningFogColor_Red = Config.Bind<float>("Evening Colors", "p_eveningFogColor_Red", 120, "Red: 0-255");
            p_eveningFogColor_Red.Value = (float)(p_eveningFogColor_Red.Value) > 255 ? 255 : p_eveningFogColor_Red.Value;
            p_eveningFogColor_Red.Value = (float)(p_eveningFogColor_Red.Value) < 1 ? 1 : p_eveningFogColor_Red.Value;

            p_eveningFogColor_Green = Config.Bind<float>("Evening Colors", "p_eveningFogColor_Green", 1, "Green: 0-255");
            p_eveningFogColor_Green.Value = (float)(p_eveningFogColor_Green.Value) > 255 ? 255 : p_eveningFogColor_Green.Value;
            p_eveningFogColor_Green.Value = (float)(p_eveningFogColor_Green.Value) < 1 ? 1 : p_eveningFogColor_Green.Value;

            p_eveningFogColor_Blue = Config.Bind<float>("Evening Colors", "p_eveningFogColor_Blue", 85, "Blue: 0-255");
            p_eveningFogColor_Blue.Value = (float)(p_eveningFogColor_Blue.Value) > 255 ? 255 : p_eveningFogColor_Blue.Value;
            p_eveningFogColor_Blue.Value = (float)(p_eveningFogColor_Blue.Value) < 1 ? 1 : p_eveningFogColor_Blue.Value;

            p_eveningFogColor_Alpha = Config.Bind<float>("Evening Colors", "p_eveningFogColor_Alpha", 0.5f, "Alpha/Opacity: 0-1");
            p_eveningFogColor_Alpha.Value = (float)(p_eveningFogColor_Alpha.Value) > 1 ? 1 : p_eveningFogColor_Alpha.Value;
            p_eveningFogColor_Alpha.Value = (float)(p_eveningFogColor_Alpha.Value) < 0 ? 0 : p_eveningFogColor_Alpha.Value;

            p_nightSunColor_Red = Config.Bind<float>("Night Colors", "p_nightSunColor_Red", 30, "Red: 0-255");
            p_nightSunColor_Red.Value = (float)(p_nightSunColor_Red.Value) > 255 ? 255 : p_nightSunColor_Red.Value;
            p_nightSunColor_Red.Value = (float)(p_nightSunColor_Red.Value) < 1 ? 1 : p_nightSunColor_Red.Value;

            p_nightSunColor_Green = Config.Bind<float>("Night Colors", "p_nightSunColor_Green", 30, "Green: 0-255");
            p_nightSunColor_Green.Value = (float)(p_nightSunColor_Green.Value) > 255 ? 255 : p_nightSunColor_Green.Value;
            p_nightSunColor_Green.Value = (float)(p_nightSunColor_Green.Value) < 1 ? 1 : p_nightSunColor_Green.Value;

            p_nightSunColor_Blue = Config.Bind<float>("Night Colors", "p_nightSunColor_Blue", 175, "Blue: 0-255");
            p_nightSunColor_Blue.Value = (float)(p_nightSunColor_Blue.Value) > 255 ? 255 : p_nightSunColor_Blue.Value;
            p_nightSunColor_Blue.Value = (float)(p_nightSunColor_Blue.Value) < 1 ? 1 : p_nightSunColor_Blue.Value;

            p_nightSunColor_Alpha = Config.Bind<float>("Night Colors", "p_nightSunColor_Alpha", 1, "Alpha/Opacity: 0-1");
            p_nightSunColor_Alpha.Value = (float)(p_nightSunColor_Alpha.Value) > 1 ? 1 : p_nightSunColor_Alpha.Value;
            p_nightSunColor_Alpha.Value = (float)(p_nightSunColor_Alpha.Value) < 0 ? 0 : p_nightSunColor_Alpha.Value;

            p_nightFogColor_Red = Config.Bind<float>("Night Colors", "p_nightFogColor_Red", 50, "Red: 0-255");
            p_nightFogColor_Red.Value = (float)(p_nightFogColor_Red.Value) > 255 ? 255 : p_nightFogColor_Red.Value;
            p_nightFogColor_Red.Value = (float)(p_nightFogColor_Red.Value) < 1 ? 1 : p_nightFogColor_Red.Value;

            p_nightFogColor_Green = Config.Bind<float>("Night Colors", "p_nightFogColor_Green", 10, "Green: 0-255");
            p_nightFogColor_Green.Value = (float)(p_nightFogColor_Green.Value) > 255 ? 255 : p_nightFogColor_Green.Value;
            p_nightFogColor_Green.Value = (float)(p_nightFogColor_Green.Value) < 1 ? 1 : p_nightFogColor_Green.Value;

            p_nightFogColor_Blue = Config.Bind<float>("Night Colors", "p_nightFogColor_Blue", 90, "Blue: 0-255");
            p_nightFogColor_Blue.Value = (float)(p_nightFogColor_Blue.Value) > 255 ? 255 : p_nightFogColor_Blue.Value;
            p_nightFogColor_Blue.Value = (float)(p_nightFogColor_Blue.Value) < 1 ? 1 : p_nightFogColor_Blue.Value;

            p_nightFogColor_Alpha = Config.Bind<float>("Night Colors", "p_nightFogColor_Alpha", 0.8f, "Alpha/Opacity: 0-1");
            p_nightFogColor_Alpha.Value = (float)(p_nightFogColor_Alpha.Value) > 1 ? 1 : p_nightFogColor_Alpha.Value;
            p_nightFogColor_Alpha.Value = (float)(p_nightFogColor_Alpha.Value) < 0 ? 0 : p_nightFogColor_Alpha.Value;

            // Without arguments, PatchAll scans the calling assembly for HarmonyPatch classes,
            // which here is the nested EnvMan_InitializeEnvironment_Patch. Because it is the last
            // step, the patch cannot run while any entry is still unbound.
            _harmony.PatchAll();
        }
    
        /// <summary>
        /// Targets EnvMan's InitializeEnvironment by name string, so the patch binds only if a
        /// method with exactly that name exists on EnvMan.
        /// </summary>
        [HarmonyPatch(typeof(EnvMan), "InitializeEnvironment")]
        private class EnvMan_InitializeEnvironment_Patch
        {
            /// <summary>
            /// Harmony prefix that receives the target's first argument by position (__0) and
            /// returns void, so the original method always runs afterward. The helpers write fields
            /// on the object they are given and return that same object.
            /// </summary>
            private static void Prefix(EnvSetup __0)
            {
                
                // Logs one line per environment setup processed.
                Debug.Log ("-------------- InitializeEnvironment");
                // The name checks are exact, case-sensitive string comparisons. For "Misty", the
                // order matters: envNormal sets the configured sun and fog colors first, and
                // envSwamp then overwrites morning, evening and night fog and adds day fog.
                // Reversing the two calls would leave the configured fog in place of the swamp
                // fog. Crypt setups skip envNormal, so none of their colors come from config.
                if (__0.m_name == "Crypt") __0 = envCrypt(__0); else if (__0.m_name == "Misty") { 
                    __0 = envNormal(__0);
                    __0 = envSwamp(__0); }
                else __0 = envNormal(__0);
                
                // Applied after every branch, including Crypt, so every environment shares the
                // configured sun height.
                __0.m_sunAngle = p_sunPosition.Value;
            }
        }
        /// <summary>
        /// Builds morning, evening and night sun and fog colors from config, leaving the day colors
        /// unchanged. For example, the default morning sun (200, 160, 10, alpha 1) becomes
        /// Color(0.784, 0.627, 0.039, 1).
        /// </summary>
        private static EnvSetup envNormal (EnvSetup env){
            // The divider is a float so that each channel division yields a fraction; it also
            // converts the 0-255 config scale to Unity's 0-1 Color components.
            float colDivider = 255;
            env.m_fogColorMorning = new Color( p_morningFogColor_Red.Value/colDivider, p_morningFogColor_Green.Value/colDivider, p_morningFogColor_Blue.Value/colDivider, p_morningFogColor_Alpha.Value);
            env.m_sunColorMorning = new Color( p_morningSunColor_Red.Value/colDivider, p_morningSunColor_Green.Value/colDivider, p_morningSunColor_Blue.Value/colDivider, p_morningSunColor_Alpha.Value );
            env.m_fogColorEvening = new Color( p_eveningFogColor_Red.Value/colDivider, p_eveningFogColor_Green.Value/colDivider, p_eveningFogColor_Blue.Value/colDivider, p_eveningFogColor_Alpha.Value );
            env.m_sunColorEvening = new Color( p_eveningSunColor_Red.Value/colDivider, p_eveningSunColor_Green.Value/colDivider, p_eveningSunColor_Blue.Value/colDivider, p_eveningSunColor_Alpha.Value );
            env.m_fogColorNight = new Color( p_nightFogColor_Red.Value/colDivider, p_nightFogColor_Green.Value/colDivider, p_nightFogColor_Blue.Value/colDivider, p_nightFogColor_Alpha.Value );
            env.m_sunColorNight = new Color( p_nightSunColor_Red.Value/colDivider, p_nightSunColor_Green.Value/colDivider, p_nightSunColor_Blue.Value/colDivider, p_nightSunColor_Alpha.Value );
            return env;
        }
        /// <summary>
        /// Sets one fixed sun color and one fixed fog color for all four times of day, including
        /// day, ignoring every config entry.
        /// </summary>
        private static EnvSetup envCrypt (EnvSetup env){
            // Declared as a float so that integer literals such as 165/colDivider divide as
            // floats. With integer division, 165/255 would give 0 and the color would be black.
            float colDivider = 255;
            // 165/255, 145/255 and 10/255 give about (0.647, 0.569, 0.039) at full opacity.
            Color dullYellow = new Color( 165/colDivider, 145/colDivider, 10/colDivider, 1 );
            env.m_sunColorMorning = dullYellow;
            env.m_sunColorDay = dullYellow;
            env.m_sunColorEvening = dullYellow;
            env.m_sunColorNight = dullYellow;
            // Low alpha of 0.3 with components of about (0.059, 0.008, 0.314).
            Color darkPurple = new Color( 15/colDivider, 2/colDivider, 80/colDivider, 0.3f );
            env.m_fogColorMorning = darkPurple;
            env.m_fogColorDay = darkPurple;
            env.m_fogColorEvening = darkPurple;
            env.m_fogColorNight = darkPurple;
            return env;
        }
        /// <summary>
        /// Replaces only fog, with a separate color for each of the four times of day at alpha 0.7,
        /// or 0.65 at night. It leaves every sun color as it was, which for Misty means the
        /// configured sun colors from envNormal.
        /// </summary>
        private static EnvSetup envSwamp (EnvSetup env){
            float colDivider = 255;
            Color poisonBrown = new Color( 80/colDivider, 40/colDivider, 1/colDivider, 0.7f );
            env.m_fogColorMorning = poisonBrown;
            // Gray sets 100/255 ≈ 0.392 on all three channels.
            Color poisonGray = new Color( 100/colDivider, 100/colDivider, 100/colDivider, 0.7f );
            env.m_fogColorDay = poisonGray;
            Color poisonBlue = new Color( 40/colDivider, 2/colDivider, 80/colDivider, 0.7f );
            env.m_fogColorEvening = poisonBlue;
            // Night fog keeps the blue channel at 80/255 but uses a slightly lower alpha (0.65)
            // than the other three fog colors (0.7).
            Color poisonNight = new Color( 2/colDivider, 2/colDivider, 80/colDivider, 0.65f );
            env.m_fogColorNight = poisonNight;
            return env;
        }

    }
}
