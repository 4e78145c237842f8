// The jobs, run as the example's host runs them: one at a time, as the plug-in's statics ask.
using System;
using System.IO;
using System.Linq;
using BigSillyGutterman;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit builds a new instance for each test, so the constructor resets all process-wide state
/// first: live objects, Harmony patches and the plug-in's statics.
/// </summary>
public class PluginTests
{
    readonly StringWriter log = new StringWriter();
    readonly BeamgunBeam prefab;

    public PluginTests()
    {
        // Destroy takes each GameObject off the live list, so frames and lookups in this test
        // reach only objects it creates itself.
        foreach (GameObject o in Object.FindObjectsOfType<GameObject>()) Object.Destroy(o);
        // Removing the plug-in's patches lets Start apply them again, so the patch list holds only
        // one set.
        new Harmony("tests").UnpatchAll("modmaker.BigSillyGutterPatches");
        MainCode.tcbundle = null;
        // Traverse reaches the private static field by name.
        Traverse.Create<MainCode>().Field("candoshit").SetValue(false);
        // Debug output and HUD messages both go to the console, so the assertions read them back
        // from this writer.
        Console.SetOut(log);
        // Rebuilt after the reset, so the HUD and camera singletons point at fresh objects and the
        // catalog key holds this test's prefab.
        prefab = Host.Scene();
    }

    static void LoadWithoutBundle()
    {
        string bundle = AppContext.BaseDirectory + "bigsillygutter";
        // With the file moved aside, LoadFromFile finds nothing and returns null; the file is put
        // back straight after Load.
        File.Move(bundle, bundle + ".away");
        Host.Load();
        File.Move(bundle + ".away", bundle);
    }

    static BeamgunBeam BeamInLevel()
    {
        Host.Load();
        SceneManager.LoadScene("Main Menu");
        Host.Frames(1);
        SceneManager.LoadScene("Level");
        Host.Frames(2);
        return MainCode.bgbeam;
    }

    [Fact]
    public void AwakeLoadsTheBundleOnceOrLogsTheError()
    {
        Host.Load();
        new GameObject("again").AddComponent<MainCode>();
        MainCode.tcbundle = null;
        LoadWithoutBundle();
        // The first Load logs the bundle, its two asset names and a kaboom line; the second
        // instance keeps the loaded bundle and logs only kaboom; once tcbundle is cleared, the
        // third logs an empty bundle name, the error and kaboom. Only the [Log] prefix is
        // stripped, so the error line keeps its own prefix.
        Assert.Equal(new[] { "Got bundle bigsillygutter (UnityEngine.AssetBundle)", "assets/formods/crabbytank/crabbytankdata.asset", "assets/formods/crabbytank/crabbyspawnable.asset", "kaboom (bigsillygutter loaded)", "kaboom (bigsillygutter loaded)", "Got bundle ", "[Error] Failed to catch BigSillyGutter bundle", "kaboom (bigsillygutter loaded)" },
            log.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Replace("[Log] ", "")));
    }

    [Fact]
    public void StartPatchesTheFiveMethods()
    {
        Host.Load();
        Assert.Equal(new[] { "BeamgunBeam.FixedUpdate", "BeamgunBeam.Update", "EndlessGrid.Start", "Gutterman.SetSpeed", "SpawnMenu.Awake" },
            new Harmony("modmaker.BigSillyGutterPatches").GetPatchedMethods().Select(m => m.DeclaringType + "." + m.Name).OrderBy(n => n));
    }

    [Fact]
    public void MainMenuWithoutTheBundleWarnsOnceAndMakesNoBeam()
    {
        LoadWithoutBundle();
        SceneManager.LoadScene("Main Menu");
        // Three frames still leave a single HUD warning, and the level that follows gets no beam.
        Host.Frames(3);
        Assert.StartsWith("Bigsillygutter failed to load.", Assert.Single(MonoSingleton<HudMessageReceiver>.Instance.messages));
        SceneManager.LoadScene("Level");
        Host.Frames(1);
        Assert.True(MainCode.beam == null);
    }

    [Fact]
    public void LevelGetsABeamUnderTheCameraMadeAgainWhenDestroyed()
    {
        BeamgunBeam beam = BeamInLevel();
        Assert.Same(MonoSingleton<CameraController>.Instance.transform, beam.transform.parent);
        // The copy under the camera has width and check speed 0, while the prefab keeps 0.35 and
        // 1, so the changes reach the copy only.
        Assert.Equal(new[] { 0f, 0f, 0.35f, 1f }, new[] { beam.beamWidth, beam.beamCheckSpeed, prefab.beamWidth, prefab.beamCheckSpeed });
        Object.Destroy(beam.gameObject);
        Host.Frames(1);
        // If bgbeam were still the destroyed beam, both sides would count as null and != would be
        // false, so this passes only for a live new beam.
        Assert.True(MainCode.beam != null && MainCode.bgbeam != beam);
    }

    [Fact]
    public void MarkedBeamDrawsToTheRaycastHitOr100UnitsAhead()
    {
        BeamgunBeam beam = BeamInLevel();
        Assert.Equal(Vector3.zero, beam.line.GetPosition(0));
        Host.Sphere("BigEnemies", new Vector3(0f, 1f, 5f), 2f);
        beam.fakeStartPoint = new Vector3(1f, 2f, 3f);
        // The ray starts at the origin along z; only the third case reaches the BigEnemies sphere,
        // entering it at z = 5 − √(4 − 1) ≈ 3.27, while the first two end 100 units ahead.
        foreach (var (canHitPlayer, cooldown, end) in new[] { (false, 0f, 100f), (true, 1f, 100f), (true, 0f, 3.27f) })
        {
            Assert.Equal(new Vector3(0f, 0f, -1f), beam.hitParticle.transform.forward);
            beam.canHitPlayer = canHitPlayer;
            beam.playerDamageCooldown = cooldown;
            beam.gameObject.SendMessage("Update");
            Assert.Equal(end, beam.hitPosition.z, 2);
            // The line starts at fakeStartPoint rather than at the beam's position, and the
            // particle sits at the hit.
            Assert.Equal(new[] { beam.fakeStartPoint, beam.hitPosition, beam.hitPosition }, new[] { beam.line.GetPosition(0), beam.line.GetPosition(1), beam.hitParticle.transform.position });
        }
        // After the hit the particle faces the sphere's normal there: ((0, 0, 3.27) − (0, 1, 5)) /
        // 2 = (0, −0.5, −√3/2).
        Assert.True(beam.hitParticle.transform.forward == new Vector3(0f, -0.5f, -(float)Math.Sqrt(3) / 2f));
    }

    [Fact]
    public void OnlyTheMarkedBeamSkipsItsOwnUpdateAndRunsItsOwnFixedUpdate()
    {
        BeamgunBeam beam = BeamInLevel();
        prefab.hitPosition = new Vector3(0f, 0f, 5f);
        beam.playerDamageCooldown = prefab.playerDamageCooldown = 1f;
        Host.Frames(1);
        Assert.Equal(prefab.hitPosition, prefab.line.GetPosition(1));
        // The unmarked prefab still draws its own line but its cooldown stays 1, while the marked
        // beam runs the game's FixedUpdate once: 1 − 0.02 = 0.98.
        Assert.Equal(new[] { 1f, 0.98f }, new[] { prefab.playerDamageCooldown, beam.playerDamageCooldown });
    }

    [Theory]
    [InlineData(0, false, 0.8f, 40f, 0.5f, 0.35f, 0.5f, 1f)]
    [InlineData(1, true, 0.9f, 45f, 0.75f, 0.5f, 2f, 2f)]
    [InlineData(2, false, 1f, 50f, 1f, 0.8f, 0.5f, 1f)]
    [InlineData(3, true, 1f, 50f, 1f, 1f, 0.5f, 1f)]
    public void CrabbytankTakesTheLaddersOfItsDifficulty(int difficulty, bool slow, float anim, float move, float windup, float tracking, float trackingSpeed, float raised)
    {
        Host.Load();
        Gutterman crabbytank = Host.Enemy("Crabbytank", difficulty, slow, trackingSpeed);
        float[] actual = { crabbytank.anim.speed, crabbytank.defaultMovementSpeed, crabbytank.nma.speed, crabbytank.windupSpeed };
        // Every expected speed is scaled by the enemy's modifier of 1.5 and the agent's speed is
        // halved in slow mode; row 1 gives 1.35, 67.5, 33.75 and 1.125, compared within 1e-4.
        Assert.Equal(new[] { anim, move, move / (slow ? 2f : 1f), windup }.Select(v => v * 1.5f), actual, (a, b) => Math.Abs(a - b) < 1e-4f);
        // Across the rows, a tracking speed of 0.5 comes out as 1 and one of 2 stays 2.
        Assert.Equal(new[] { tracking, raised }, new[] { crabbytank.trackingSpeedMultiplier, crabbytank.trackingSpeed });
    }

    [Fact]
    public void OtherGuttermenKeepTheirOwnSpeeds()
    {
        Host.Load();
        // 15 is SetSpeed's own 10 × 1.5, so a Gutterman not named Crabbytank keeps it.
        Assert.Equal(15f, Host.Enemy("Plain", 1, false, 0.5f).defaultMovementSpeed);
    }

    [Fact]
    public void EndlessGridGainsCrabbyTankDataOnceOverTwoStarts()
    {
        Host.Load();
        Assert.Equal(new[] { "EndlessEnemy", "CrabbyTankData" }, Host.EndlessGrid().Select(e => e.name));
    }

    [Fact]
    public void SpawnMenusEndWithOneCrabbySpawnable()
    {
        Host.Load();
        Assert.Equal(new[] { "SpawnableObject", "CrabbySpawnable" }, Host.SpawnMenu().Select(e => e.name));
    }

    [Fact]
    public void HelpersKeepTheirRules()
    {
        MainCode plugin = Host.Load();
        GameObject[] chain = { new GameObject("a"), new GameObject("b"), new GameObject("c") };
        chain[1].transform.parent = chain[0].transform;
        chain[2].transform.parent = chain[1].transform;
        MainCode.SetLayerRecursive(chain[0], "Environment");
        // Environment is layer 1 in the table here, and the grandchild changes too, so the change
        // reaches past direct children.
        Assert.All(chain, o => Assert.Equal(1, o.layer));
        Vector3 shaken = plugin.Shake(new Vector3(2f, -3f, 0f), Vector3.zero, 100f);
        // For these arguments each axis may move at most 0.0101 from the input.
        Assert.All(new[] { shaken.x - 2f, shaken.y + 3f, shaken.z }, d => Assert.InRange(d, -0.0101f, 0.0101f));
        MainCode.Log("two", 2);
        Assert.EndsWith("[Warning] two\n", log.ToString());
        // The bundle lists full lowercase paths, so a bare file name matches none of them and the
        // test expects null.
        Assert.Null(MainCode.FetchFromBundle<EndlessEnemy>("CrabbyTankData.asset"));
    }
}
