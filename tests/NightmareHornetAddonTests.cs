/*
 * Tests for the plugin, each set up the way the loader and the game would set it up. The
 * constructor sends console output into a StringWriter so log lines can be read, points the
 * plugins folder at a fresh temporary directory, builds the scenery group objects and adds the
 * plugin. Each test writes a packs.txt, loads a room, lets time pass and checks colours and log
 * text. Dispose destroys every live GameObject, which also stops the plugin's coroutines, then
 * restores the console and deletes the folder.
 */
using System;
using System.IO;
using BepInEx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// Each test hosts the plugin as the loader and the game do. The engine's state is static, so the
// tests stay in one class, which xunit runs one test at a time.
public class NightmareHornetAddonTests : IDisposable
{
    private const string SkinFolder = "SilksongSkinCreators-Stitchwork";
    private static readonly Color HiveOld = new Color(0.434f, 0.3181f, 0.1781f, 0.6392f);
    /// <summary>
    /// This is what a sprite that starts as HiveOld is expected to become; it differs from HiveOld
    /// only in green.
    /// </summary>
    private static readonly Color HiveNew = new Color(0.434f, 0f, 0.1781f, 0.6392f);

    /// <summary>
    /// The real writer is kept so Dispose can restore it; otherwise later output would go into this
    /// test's discarded log.
    /// </summary>
    private readonly TextWriter console = Console.Out;
    private readonly StringWriter log = new StringWriter();
    private readonly string plugins = Directory.CreateTempSubdirectory().FullName;
    private readonly GameObject host = new GameObject("BepInEx_Manager");
    private readonly GameObject hive, end, lighting;

    public NightmareHornetAddonTests()
    {
        Console.SetOut(log);
        Paths.PluginPath = plugins;
        hive = new GameObject("Hive Scenery", new GameObject("Scenery Groups"));
        end = new GameObject("End Scenery", hive.parent);
        lighting = new GameObject("Hive_Memory_Lighting", new GameObject("Memory Control"));
        // Awake runs inside AddComponent, so the "loaded" line the first test checks is already
        // logged when the constructor returns.
        host.AddComponent<NightmareHornetAddon>();
    }

    public void Dispose()
    {
        // The array is a snapshot, and Destroy ignores objects already gone, so children destroyed
        // along with their roots are skipped safely.
        foreach (GameObject go in Resources.FindObjectsOfTypeAll<GameObject>())
        {
            Object.Destroy(go);
        }
        Console.SetOut(console);
        Directory.Delete(plugins, true);
    }

    private void WritePacks(string folder, string text)
    {
        // An empty folder puts packs.txt straight into the skin folder, while "Packs/Red" nests it
        // two levels deeper.
        string dir = Path.Combine(plugins, SkinFolder, folder);
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "packs.txt"), text);
    }

    private static SpriteRenderer Sprite(GameObject parent, Color color)
    {
        SpriteRenderer sprite = new GameObject("Sprite", parent).AddComponent<SpriteRenderer>();
        sprite.color = color;
        return sprite;
    }

    private static ParticleSystem Particles(GameObject go, Color color)
    {
        ParticleSystem particles = go.AddComponent<ParticleSystem>();
        var main = particles.main;
        main.startColor = new ParticleSystem.MinMaxGradient(color);
        return particles;
    }

    private static void Enter(string room = "Memory_Red")
    {
        SceneManager.LoadScene(room);
        // One second is past the half-second wait that the crimson test pins between 0.4 and 0.6
        // seconds.
        Time.Pass(1f);
    }

    [Fact]
    public void LoadsAndActsOnALaterRoomLoad()
    {
        Assert.Contains("Nightmare Hornet Addon is loaded!", log.ToString());
        WritePacks("", "+|NHRedMemory|");
        // No time passes here: the log line shows up during LoadScene itself.
        SceneManager.LoadScene("Memory_Red");
        Assert.Contains("Entered room: Memory_Red and NHRedMemory is active!", log.ToString());
    }

    [Fact]
    public void SkipsWhenThePackIsOffOrItsFolderMissing()
    {
        SpriteRenderer sprite = Sprite(hive, HiveOld);
        // With no packs.txt yet, the log reports the folder as not found and treats the pack as
        // off.
        Enter();
        Assert.Contains("folder not found", log.ToString());
        Assert.Contains("NHRedMemory is not enabled in packs.txt", log.ToString());

        // The pack is off, commented out, given a longer name and written in lower case; none of
        // these lines turns it on.
        WritePacks("", "-|NHRedMemory|\n# +|NHRedMemory|\n+|NHRedMemoryRed|\n+|nhredmemory|");
        log.GetStringBuilder().Clear();
        Enter();
        Assert.Contains("NHRedMemory is not enabled in packs.txt", log.ToString());

        // A null plugins path makes reading fail, which is logged as an error; the sprite has kept
        // HiveOld through all three entries.
        Paths.PluginPath = null;
        log.GetStringBuilder().Clear();
        Enter();
        Assert.Contains("Error reading packs.txt", log.ToString());
        Assert.Contains("NHRedMemory is not enabled in packs.txt", log.ToString());
        Assert.Equal(HiveOld, sprite.color);
    }

    [Fact]
    public void OnlyTheExactRoomNameWithAnIndentedLineInANestedPacksTurnsItOn()
    {
        SpriteRenderer sprite = Sprite(hive, HiveOld);
        WritePacks("Packs/Red", "-|Other|\n   +|NHRedMemory|Nightmare");
        // The room name must match exactly, case included, yet an indented line with text after
        // the second '|' in a nested folder does turn the pack on.
        Enter("memory_red");
        Assert.Equal(HiveOld, sprite.color);
        Assert.DoesNotContain("Entered room", log.ToString());

        Enter();
        Assert.Equal(HiveNew, sprite.color);
    }

    [Fact]
    public void SceneryOfTheGroupsTurnsCrimsonHalfASecondAfterEntering()
    {
        WritePacks("", "+|NHRedMemory|");
        // This object is inactive, yet its sprite still gets recoloured.
        var hidden = new GameObject("Hidden", end);
        hidden.SetActive(false);
        // Each channel is within 0.05 of Hive wall (0.7736, 0.5417, 0.2445, 0.4118), so the whole
        // colour is replaced by that entry's target, alpha 0.4118 included.
        var near = new Color(0.80f, 0.52f, 0.25f, 0.40f);
        SpriteRenderer nearSprite = Sprite(hive, near);
        SpriteRenderer hiddenSprite = Sprite(hidden, HiveOld);
        // Within 0.05 of two entries, the earlier of which wins.
        SpriteRenderer twice = Sprite(lighting, new Color(0.754f, 0.474f, 0.132f, 0.48f));
        // Only alpha differs from HiveOld, by 0.0608, which is over the tolerance, so this sprite
        // is left alone.
        var alphaOff = new Color(0.434f, 0.3181f, 0.1781f, 0.70f);
        SpriteRenderer alphaOffSprite = Sprite(hive, alphaOff);
        // This sprite sits under Memory Control rather than inside the lighting group, so it stays
        // unchanged.
        SpriteRenderer outside = Sprite(lighting.parent, HiveOld);

        SceneManager.LoadScene("Memory_Red");
        Time.Pass(0.4f);
        Assert.Equal(near, nearSprite.color);
        Time.Pass(0.2f);

        Assert.Equal(new Color(0.7736f, 0.0205f, 0.1645f, 0.4118f), nearSprite.color);
        Assert.Equal(nearSprite.color, nearSprite.material.color);
        Assert.Equal(HiveNew, hiddenSprite.color);
        Assert.Equal(HiveNew, hiddenSprite.material.color);
        Assert.Equal(new Color(0.7547f, 0f, 0.1317f, 0.4392f), twice.color);
        Assert.Equal(alphaOff, alphaOffSprite.color);
        Assert.Equal(HiveOld, outside.color);
    }

    [Fact]
    public void MatchingParticleSystemsAnywhereGetTheNightmarePalette()
    {
        WritePacks("", "+|NHRedMemory|");
        // These particles are within tolerance of the orange colour, and the peach system on an
        // inactive root is matched as well.
        ParticleSystem orange = Particles(new GameObject("Sparks"), new Color(0.86f, 0.53f, 0.03f, 1f));
        var blueprint = new GameObject("Blueprint");
        blueprint.SetActive(false);
        ParticleSystem peach = Particles(blueprint, new Color(0.8491f, 0.6633f, 0.3244f, 1f));
        var white = new Color(1f, 1f, 1f, 1f);
        ParticleSystem dust = Particles(new GameObject("Dust"), white);

        Enter();

        Assert.Equal(new Color(0.2588f, 0.2394f, 0.4300f, 1f), orange.main.startColor.color);
        Assert.Equal(new Color(0.988f, 0.455f, 0.518f, 1f), peach.main.startColor.color);
        Assert.Equal(white, dust.main.startColor.color);
    }

    [Fact]
    public void ADestroyedPluginNoLongerActsOnTheRoom()
    {
        WritePacks("", "+|NHRedMemory|");
        SpriteRenderer sprite = Sprite(hive, HiveOld);
        // Destroying the host destroys the plugin component, so after this the plugin neither logs
        // nor recolours.
        Object.Destroy(host);
        Enter();
        Assert.Equal(HiveOld, sprite.color);
        Assert.DoesNotContain("Entered room", log.ToString());
    }
}
