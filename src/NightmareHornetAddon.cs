/*
 * Recolors sprites and particle systems in one scene, but only when a pack line is enabled in a
 * packs.txt file. Awake builds two color palettes and subscribes to scene loads. OnSceneLoaded
 * filters by scene name and checks the packs flag, then starts a coroutine. After half a second,
 * the coroutine recolors SpriteRenderers under three hierarchy paths, then every ParticleSystem
 * Unity returns. Each recolor uses the first palette entry whose old color is within 0.05 on every
 * channel of the current color. OnDestroy removes the scene-load handler.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using UnityEngine;
using UnityEngine.SceneManagement;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
public class NightmareHornetAddon : BaseUnityPlugin
{
    public const string PluginGuid = "com.yourname.nightmarehornetaddon";
    public const string PluginName = "Nightmare Hornet Addon";
    public const string PluginVersion = "1.0.0";

    /// <summary>
    /// Compared to Scene.name exactly, so spelling and case must match the scene's name.
    /// </summary>
    private string targetRoomName = "Memory_Red";
    
    /// <summary>
    /// Each path goes to GameObject.Find, which returns only active objects; a path that finds
    /// nothing is skipped without a log line.
    /// </summary>
    private List<string> targetGroupPaths = new List<string>
    {
        "Scenery Groups/Hive Scenery",
        "Scenery Groups/End Scenery",
        "Memory Control/Hive_Memory_Lighting"
    };

    /// <summary>
    /// One palette entry: a color within tolerance of OldColor is replaced outright by NewColor,
    /// alpha included.
    /// </summary>
    private struct ColorSwap
    {
        public Color OldColor;
        public Color NewColor;
        public ColorSwap(Color old, Color newCol) { OldColor = old; NewColor = newCol; }
    }

    // The global palette for shifting all Hive Scenery to Crimson Core colors
    private List<ColorSwap> scenerySwaps;

    /// <summary>
    /// Compared against each particle system's start color; filled in Awake alongside scenerySwaps.
    /// </summary>
    private List<ColorSwap> particleSwaps;

    void Awake()
    {
        Logger.LogInfo("Nightmare Hornet Addon is loaded! Listening for scene changes.");
        
        // Every scenery entry keeps its alpha, and most keep red and blue and lower only green;
        // for example, the second entry takes green from 0.5417 to 0.0205. Entries are tried in
        // order and the first match wins, so where two old colors both lie within 0.05 of a
        // sprite's color, the earlier entry applies.
        scenerySwaps = new List<ColorSwap>
        {
            new ColorSwap(new Color(0.434f, 0.3181f, 0.1781f, 0.6392f), new Color(0.434f, 0f, 0.1781f, 0.6392f)),
            new ColorSwap(new Color(0.7736f, 0.5417f, 0.2445f, 0.4118f), new Color(0.7736f, 0.0205f, 0.1645f, 0.4118f)),
            new ColorSwap(new Color(0.7736f, 0.5417f, 0.2445f, 0.6588f), new Color(0.7736f, 0.2517f, 0.2445f, 0.6588f)),
            new ColorSwap(new Color(0.7736f, 0.5417f, 0.2445f, 0.4941f), new Color(0.7736f, 0.2517f, 0.2445f, 0.4941f)),
            new ColorSwap(new Color(0.7642f, 0.5704f, 0.3208f, 0.7294f), new Color(0.7642f, 0.3204f, 0.3208f, 0.7294f)),
            new ColorSwap(new Color(0.7736f, 0.5417f, 0.2445f, 0.7294f), new Color(0.7736f, 0.1462f, 0.2445f, 0.7294f)),
            new ColorSwap(new Color(0.6698f, 0.4616f, 0.2117f, 0.6392f), new Color(0.6698f, 0.1116f, 0.2117f, 0.6392f)),
            new ColorSwap(new Color(0.6698f, 0.4616f, 0.2117f, 0.3882f), new Color(0.6698f, 0.1116f, 0.2117f, 0.3882f)),
            new ColorSwap(new Color(0.7075f, 0.5834f, 0.3972f, 0.5882f), new Color(0.7075f, 0.2634f, 0.3972f, 0.5882f)),
            new ColorSwap(new Color(0.6415f, 0.4655f, 0.2451f, 1f),      new Color(0.6415f, 0.2255f, 0.2451f, 1f)),
            new ColorSwap(new Color(0.6415f, 0.4655f, 0.2451f, 0.7294f), new Color(0.6415f, 0.2255f, 0.2451f, 0.7294f)),
            new ColorSwap(new Color(0.6604f, 0.4577f, 0.1838f, 0.8f),    new Color(0.6604f, 0.1477f, 0.1838f, 0.8f)),
            new ColorSwap(new Color(0.6415f, 0.4655f, 0.2451f, 0.3765f), new Color(0.6415f, 0.2255f, 0.2451f, 0.3765f)),
            new ColorSwap(new Color(0.6415f, 0.4655f, 0.2451f, 0.5686f), new Color(0.6415f, 0.2255f, 0.2451f, 0.5686f)),
            new ColorSwap(new Color(0.7547f, 0.4725f, 0.1317f, 0.4392f), new Color(0.7547f, 0f, 0.1317f, 0.4392f)),
            new ColorSwap(new Color(0.7529f, 0.4759f, 0.1333f, 0.5255f), new Color(0.5629f, 0f, 0.1333f, 0.5255f)),
            new ColorSwap(new Color(0.7529f, 0.4759f, 0.1333f, 0.3765f), new Color(0.5629f, 0.015f, 0.1333f, 0.3765f)),
            new ColorSwap(new Color(0.7529f, 0.4759f, 0.1333f, 0.6314f), new Color(0.5629f, 0f, 0.1333f, 0.6314f)),
            new ColorSwap(new Color(0.7529f, 0.4759f, 0.1333f, 0.9647f), new Color(0.5629f, 0f, 0.1333f, 0.9647f)),
            new ColorSwap(new Color(0.9151f, 0.7593f, 0.5655f, 0.6588f), new Color(0.9151f, 0.4093f, 0.4955f, 0.6588f)),
            new ColorSwap(new Color(0.9151f, 0.7593f, 0.5655f, 0.5529f), new Color(0.9151f, 0.4093f, 0.4955f, 0.5529f)),
            new ColorSwap(new Color(0.9338f, 0.6894f, 0.3227f, 0.3961f), new Color(0.9338f, 0.0394f, 0.3227f, 0.3961f)),
            new ColorSwap(new Color(0.8679f, 0.6612f, 0.4544f, 0.5961f), new Color(0.8679f, 0.3212f, 0.4544f, 0.5961f)),
            new ColorSwap(new Color(0.8667f, 0.6469f, 0.4706f, 1f),      new Color(0.8667f, 0.3269f, 0.4706f, 1f)),
            new ColorSwap(new Color(0.5849f, 0.4711f, 0.1628f, 0.7216f), new Color(0.5849f, 0.0711f, 0.1628f, 0.7216f)),
            new ColorSwap(new Color(0.8302f, 0.5411f, 0.0000f, 0.6510f), new Color(0.8302f, 0.0000f, 0.0000f, 0.6510f)),
            new ColorSwap(new Color(0.6698f, 0.5007f, 0.2686f, 0.8000f), new Color(0.6698f, 0.1807f, 0.2686f, 0.8000f))
        };

        // The global palette for the Nightmare Particle Colors
        particleSwaps = new List<ColorSwap>
        {
            // Orange Magic Particles to Nightmare Purple
            new ColorSwap(new Color(0.8588f, 0.5294f, 0.0314f, 1f), new Color(0.2588f, 0.2394f, 0.4300f, 1f)),
            // Soft Peachy Magic Particles to Nightmare Pink
            new ColorSwap(new Color(0.8491f, 0.6633f, 0.3244f, 1f), new Color(0.988f, 0.455f, 0.518f, 1f))
        };

        // Every later scene load, single or additive, reaches OnSceneLoaded until OnDestroy
        // unsubscribes.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // The load mode is ignored, so an additive load of the target scene triggers the swap too.
        if (scene.name == targetRoomName)
        {
            // Check for NHRedMemory flag first
            if (!CheckIfNHRedMemoryIsEnabled())
            {
                Logger.LogInfo($"Entered room: {scene.name}, but NHRedMemory is not enabled in packs.txt. Skipping swaps.");
                return;
            }

            Logger.LogInfo($"Entered room: {scene.name} and NHRedMemory is active! Initializing comprehensive swap...");
            // The packs check runs on every entry to the room, so a change to packs.txt takes
            // effect on the next load.
            StartCoroutine(ApplyAllSwapsWithDelay());
        }
    }

    /// <summary>
    /// Returns true only if a packs.txt file somewhere under the pack folder has a line that begins
    /// with "+|NHRedMemory|" after trimming. A missing folder, no matching line, or any IO error
    /// all give false.
    /// </summary>
    private bool CheckIfNHRedMemoryIsEnabled()
    {
        try 
        {
            string stitchworkFolderPath = Path.Combine(BepInEx.Paths.PluginPath, "SilksongSkinCreators-Stitchwork");
            
            if (!Directory.Exists(stitchworkFolderPath))
            {
                Logger.LogInfo("SilksongSkinCreators-Stitchwork folder not found. Skipping NHRedMemory check.");
                return false; 
            }

            // The search is recursive, so several packs.txt files may be read; the first matching
            // line ends the whole search.
            string[] packsFiles = Directory.GetFiles(stitchworkFolderPath, "packs.txt", SearchOption.AllDirectories);

            foreach (string filePath in packsFiles)
            {
                string[] lines = File.ReadAllLines(filePath);
                foreach (string line in lines)
                {
                    // Trim tolerates surrounding whitespace, but a line without the leading "+|"
                    // does not count.
                    if (line.Trim().StartsWith("+|NHRedMemory|"))
                    {
                        return true;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception is logged and falls through to false, rather than escaping the
            // scene-load handler.
            Logger.LogError($"Error reading packs.txt: {ex.Message}");
        }

        return false; 
    }

    private IEnumerator ApplyAllSwapsWithDelay()
    {
        // The swap runs half a second after the load, so colors the scene's objects hold at that
        // moment are what get matched.
        yield return new WaitForSeconds(0.5f); 

        foreach (string groupPath in targetGroupPaths)
        {
            GameObject sceneryGroup = GameObject.Find(groupPath);
            
            if (sceneryGroup != null)
            {
                ProcessSceneryGroup(sceneryGroup);
            }
        }

        PatchAllParticlesByColor();
    }

    private void ProcessSceneryGroup(GameObject sceneryGroup)
    {
        // Passing true includes inactive children, so sprites hidden at load time are recolored as
        // well.
        SpriteRenderer[] renderers = sceneryGroup.GetComponentsInChildren<SpriteRenderer>(true);
        int sceneryCount = 0;

        foreach (SpriteRenderer sr in renderers)
        {
            // Each sprite is matched only against its color before this pass, so a new color is
            // never fed back into the palette.
            foreach (ColorSwap swap in scenerySwaps)
            {
                if (ColorsMatch(sr.color, swap.OldColor))
                {
                    sr.color = swap.NewColor;
                    // The material's _Color is set too when the shader has that property, so both
                    // tints carry the new color.
                    if (sr.material != null && sr.material.HasProperty("_Color"))
                    {
                        sr.material.color = swap.NewColor;
                    }
                    // Counts sprites changed, since the break below allows at most one swap per
                    // sprite.
                    sceneryCount++;
                    break; 
                }
            }
        }
        
        Logger.LogInfo($"Swapped colors on {sceneryCount} sprites in '{sceneryGroup.name}'.");
    }

    private void PatchAllParticlesByColor()
    {
        // FindObjectsOfTypeAll also returns inactive and non-scene objects such as prefabs, so
        // systems spawned from them later get the new color too.
        ParticleSystem[] particleSystems = Resources.FindObjectsOfTypeAll<ParticleSystem>();
        int particleCount = 0;

        foreach (ParticleSystem ps in particleSystems)
        {
            // Assigning through this module struct writes the change back to the particle system.
            var main = ps.main;
            // Only this one color is compared; on a match, the whole start-color setting is
            // replaced by a single constant color.
            Color currentStartColor = main.startColor.color;

            foreach (ColorSwap swap in particleSwaps)
            {
                if (ColorsMatch(currentStartColor, swap.OldColor))
                {
                    main.startColor = new ParticleSystem.MinMaxGradient(swap.NewColor);
                    particleCount++;
                    break;
                }
            }
        }
        
        Logger.LogInfo($"Swapped colors on {particleCount} Particle Systems (including blueprints).");
    }

    /// <summary>
    /// Every channel, alpha included, must be within tolerance, and the bound is inclusive. For
    /// example, red 0.8588 against 0.82 differs by 0.0388 and passes, but alpha 1 against 0.94
    /// differs by 0.06 and fails the whole match.
    /// </summary>
    private bool ColorsMatch(Color c1, Color c2, float tolerance = 0.05f)
    {
        return Mathf.Abs(c1.r - c2.r) <= tolerance &&
               Mathf.Abs(c1.g - c2.g) <= tolerance &&
               Mathf.Abs(c1.b - c2.b) <= tolerance &&
               Mathf.Abs(c1.a - c2.a) <= tolerance;
    }
    
    void OnDestroy()
    {
        // Unsubscribing stops a destroyed plugin instance from being called on later scene loads.
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }
}
