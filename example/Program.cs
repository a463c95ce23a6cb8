// Does the host's part for the plugin, which BepInEx's loader and the game do in play: sets the
// plugins folder, builds the room, creates the plugin, loads the room and lets half a second pass.
using System;
using System.Linq;
using BepInEx;
using UnityEngine;
using UnityEngine.SceneManagement;

if (args.Length == 0)
{
    Console.WriteLine("usage: dotnet run --project example -- <plugins folder> [room]");
    return 1;
}
Paths.PluginPath = args[0];
string room = args.Length > 1 ? args[1] : "Memory_Red";

var hive = new GameObject("Hive Scenery", new GameObject("Scenery Groups"));
var end = new GameObject("End Scenery", hive.parent);
var lighting = new GameObject("Hive_Memory_Lighting", new GameObject("Memory Control"));
var hidden = new GameObject("Hidden", hive);
hidden.SetActive(false);
Sprite(hive, "Hive wall", new Color(0.7736f, 0.5417f, 0.2445f, 0.4118f));
Sprite(hidden, "Hidden comb", new Color(0.6415f, 0.4655f, 0.2451f, 1f));
Sprite(end, "End pillar", new Color(0.8302f, 0.5411f, 0f, 0.651f));
Sprite(end, "Blue stone", new Color(0.2f, 0.3f, 0.8f, 1f));
Sprite(lighting, "Glow", new Color(0.9151f, 0.7593f, 0.5655f, 0.6588f));
Particles("Orange sparks", new Color(0.8588f, 0.5294f, 0.0314f, 1f));
Particles("Peach motes", new Color(0.8491f, 0.6633f, 0.3244f, 1f));
Particles("White dust", new Color(1f, 1f, 1f, 1f));

// Resources.FindObjectsOfTypeAll lists live objects in creation order, inactive ones included, so
// the Hidden comb is listed too, and names, before and after all line up index by index.
SpriteRenderer[] sprites = Resources.FindObjectsOfTypeAll<SpriteRenderer>();
ParticleSystem[] particles = Resources.FindObjectsOfTypeAll<ParticleSystem>();
string[] names = sprites.Select(s => s.gameObject.name).Concat(particles.Select(p => p.gameObject.name)).ToArray();
string[] before = Colours();

// The plugin must exist before LoadScene, because LoadScene raises sceneLoaded at once and nothing
// replays it; AddComponent runs Awake, as the loader does.
new GameObject("BepInEx_Manager").AddComponent<NightmareHornetAddon>();
SceneManager.LoadScene(room);
// Pass resumes every coroutine whose resume time is at or before the new time, so a wait of up to
// 0.5 seconds is over here.
Time.Pass(0.5f);

string[] after = Colours();
for (int i = 0; i < names.Length; i++)
{
    // Names are left-aligned in 14 columns, so "Hive wall" gets five trailing spaces before its
    // colours.
    Console.WriteLine($"{names[i],-14} {before[i]} -> {after[i]}");
}
return 0;

string[] Colours()
{
    return sprites.Select(s => Format(s.color)).Concat(particles.Select(p => Format(p.main.startColor.color))).ToArray();
}

// Invariant culture keeps the decimal point a '.' under any locale; four places turn 0.4118f into
// "0.4118".
static string Format(Color c) => FormattableString.Invariant($"({c.r:0.0000}, {c.g:0.0000}, {c.b:0.0000}, {c.a:0.0000})");

static void Sprite(GameObject parent, string name, Color color)
{
    new GameObject(name, parent).AddComponent<SpriteRenderer>().color = color;
}

static void Particles(string name, Color color)
{
    var main = new GameObject(name).AddComponent<ParticleSystem>().main;
    main.startColor = new ParticleSystem.MinMaxGradient(color);
}
