// Plays the host (the mod loader, the engine and the game) and prints what happened; the tests use its parts.
using System;
using System.Linq;
using BigSillyGutterman;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

/// <summary>
/// Each method builds one part of the running game on the engine here; the tests call them one at a
/// time after resetting everything, and Main calls them in sequence and prints what each produced.
/// </summary>
public static class Host
{
    // The mod loader creates the plug-in, then the engine starts it.
    public static MainCode Load()
    {
        MainCode plugin = new GameObject("BepInEx_Manager").AddComponent<MainCode>();
        // AddComponent has already run Awake, but nothing here calls Start on its own, so it is
        // sent by hand; the patching test depends on Start having run.
        plugin.gameObject.SendMessage("Start");
        return plugin;
    }

    // The game's HUD, its camera, and the beam prefab in its Addressables catalog.
    public static BeamgunBeam Scene()
    {
        // Both singletons register themselves in Awake, which runs inside AddComponent, so their
        // Instance fields are set as soon as these lines return; Main later reads the HUD's
        // messages through that Instance.
        new GameObject("HUD").AddComponent<HudMessageReceiver>();
        new GameObject("Main Camera").AddComponent<CameraController>();
        var prefab = new GameObject("BeamgunBeam").AddComponent<BeamgunBeam>();
        prefab.line = prefab.gameObject.AddComponent<LineRenderer>();
        prefab.hitParticle = new GameObject("HitParticle");
        // LoadAssetAsync with exactly this key returns this GameObject; any other key gives a null
        // result.
        Addressables.catalog["Assets/Prefabs/Unused/BeamgunBeam.prefab"] = prefab.gameObject;
        return prefab;
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            // A frame sends Update to every live object, then FixedUpdate in a second pass; each
            // pass takes a fresh list, so an object created during Update still gets FixedUpdate
            // in the same frame, and a destroyed GameObject gets neither.
            foreach (GameObject o in UnityEngine.Object.FindObjectsOfType<GameObject>()) o.SendMessage("Update");
            foreach (GameObject o in UnityEngine.Object.FindObjectsOfType<GameObject>()) o.SendMessage("FixedUpdate");
        }
    }

    public static void Sphere(string layer, Vector3 position, float radius)
    {
        // The object is named after its layer; NameToLayer gives 1 for Environment and 2 for
        // BigEnemies from the small table here, and -1 for any other name.
        var sphere = new GameObject(layer) { layer = LayerMask.NameToLayer(layer) };
        sphere.AddComponent<SphereCollider>().radius = radius;
        sphere.transform.position = position;
    }

    // An enemy appearing with the speed modifier 1.5.
    public static Gutterman Enemy(string fullName, int difficulty, bool slowMode, float trackingSpeed)
    {
        var enemy = new GameObject("Gutterman");
        // The modifier of 1.5 scales every speed, so SetSpeed alone gives a movement speed of 10 ×
        // 1.5 = 15, and the tests multiply their expected values by 1.5.
        enemy.AddComponent<EnemyIdentifier>().overrideFullName = fullName;
        enemy.GetComponent<EnemyIdentifier>().totalSpeedModifier = 1.5f;
        // These must be in place before Start, because SetSpeed finds them through GetComponent
        // and writes nma.speed; without the agent that write fails and the error is only logged.
        enemy.AddComponent<Animator>();
        enemy.AddComponent<NavMeshAgent>();
        var gutterman = enemy.AddComponent<Gutterman>();
        // Set before Start is sent, so that SetSpeed, and anything patched into it, sees these
        // values.
        gutterman.difficulty = difficulty;
        gutterman.slowMode = slowMode;
        gutterman.trackingSpeed = trackingSpeed;
        enemy.SendMessage("Start");
        return gutterman;
    }

    // An endless-mode grid starting twice.
    public static EndlessEnemy[] EndlessGrid()
    {
        var prefabs = ScriptableObject.CreateInstance<PrefabDatabase>();
        prefabs.specialEnemies = new[] { ScriptableObject.CreateInstance<EndlessEnemy>() };
        var grid = new GameObject("EndlessGrid");
        grid.AddComponent<EndlessGrid>().prefabs = prefabs;
        // Start is sent twice to check that the special enemy is added only once; the test expects
        // exactly two entries afterwards.
        grid.SendMessage("Start");
        grid.SendMessage("Start");
        // Read from the database after both starts, because the array in that field may have been
        // replaced.
        return prefabs.specialEnemies;
    }

    // Spawn menus waking in two levels with one database.
    public static SpawnableObject[] SpawnMenu()
    {
        var objects = ScriptableObject.CreateInstance<SpawnableObjectsDatabase>();
        objects.enemies = new[] { ScriptableObject.CreateInstance<SpawnableObject>() };
        // Both menus share one database, so an entry added by the first menu's Awake must not be
        // added again by the second.
        for (int i = 0; i < 2; i++)
        {
            var menu = new GameObject("SpawnMenu");
            // Deactivated before the component is added, so its Awake waits until objects is
            // assigned; SetActive(true) then wakes it with the database already in place.
            menu.SetActive(false);
            menu.AddComponent<SpawnMenu>().objects = objects;
            menu.SetActive(true);
        }
        return objects.enemies;
    }

    static void Main()
    {
        Load();
        BeamgunBeam prefab = Scene();
        // Loading a scene fires sceneLoaded immediately and keeps every existing object, so the
        // plug-in, the HUD and the prefab carry over from one scene to the next.
        SceneManager.LoadScene("Main Menu");
        Frames(2);
        Console.WriteLine("Main menu: HUD messages: " + MonoSingleton<HudMessageReceiver>.Instance.messages.Count);
        SceneManager.LoadScene("Level");
        // An Environment sphere of radius 2, 10 units along z, gives the beam something to hit in
        // the level.
        Sphere("Environment", new Vector3(0f, 0f, 10f), 2f);
        Frames(2);
        BeamgunBeam beam = MainCode.bgbeam;
        // The null check uses the engine's overloaded ==, so a destroyed beam prints as none
        // rather than its stale fields.
        Console.WriteLine("Camera beam: " + (MainCode.beam == null ? "none" : "under " + beam.transform.parent.gameObject.name + ", width " + beam.beamWidth + " (prefab " + prefab.beamWidth + "), line " + beam.line.GetPosition(0) + " to " + beam.line.GetPosition(1) + ", particle facing " + beam.hitParticle.transform.forward));
        // Destroying the beam and running one frame shows whether the plug-in makes a new one.
        if (MainCode.beam != null) UnityEngine.Object.Destroy(MainCode.beam);
        Frames(1);
        Console.WriteLine("Camera beam after it was destroyed: " + (MainCode.beam == null ? "none" : "a new one"));
        foreach (string name in new[] { "Crabbytank", "Plain" })
        {
            // With difficulty 1 and slow mode on, the test table expects the Crabbytank to get
            // anim 0.9 × 1.5 = 1.35, move 45 × 1.5 = 67.5, agent half of that at 33.75, windup
            // 1.125 and tracking x0.5.
            Gutterman g = Enemy(name, 1, true, 0f);
            Console.WriteLine(name + ": anim " + g.anim.speed + ", move " + g.defaultMovementSpeed + ", agent " + g.nma.speed + ", windup " + g.windupSpeed + ", tracking x" + g.trackingSpeedMultiplier);
        }
        Console.WriteLine("Endless mode special enemies: " + string.Join(", ", EndlessGrid().Select(e => e.name)));
        Console.WriteLine("Spawn menu enemies: " + string.Join(", ", SpawnMenu().Select(e => e.name)));
    }
}
