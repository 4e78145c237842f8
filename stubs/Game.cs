// Stand-in for the game's own classes, which can't be had here: what Plugin.cs and the example use.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    public static T Instance;
    public static T instance => Instance;

    protected virtual void Awake()
    {
        Instance = (T)this;
    }
}

public class HudMessageReceiver : MonoSingleton<HudMessageReceiver>
{
    // Every message shown, for the host.
    public readonly List<string> messages = new List<string>();

    public void SendHudMessage(string newmessage, string newinput, string newmessage2, int delay, bool silent)
    {
        messages.Add(newmessage);
        System.Console.WriteLine("HUD: " + newmessage);
    }
}

public class CameraController : MonoSingleton<CameraController>
{
}

public static class SceneHelper
{
    public static string CurrentScene => SceneManager.GetActiveScene().name;
}

public enum LMD { Environment, EnvironmentAndBigEnemies }

public static class LayerMaskDefaults
{
    public static LayerMask Get(LMD lmd)
    {
        int mask = 1 << LayerMask.NameToLayer("Environment");
        if (lmd == LMD.EnvironmentAndBigEnemies) mask |= 1 << LayerMask.NameToLayer("BigEnemies");
        return new LayerMask { value = mask };
    }
}

public class BeamgunBeam : MonoBehaviour
{
    public LineRenderer line;
    public GameObject hitParticle;
    public Vector3 fakeStartPoint;
    public Vector3 hitPosition;
    public float beamWidth = 0.35f;
    public float beamCheckSpeed = 1f;
    public bool canHitPlayer;
    public float playerDamageCooldown;

    // The game's own, plainly: the line to hitPosition.
    void Update()
    {
        line.SetPosition(0, transform.position);
        line.SetPosition(1, hitPosition);
    }

    // The game's own, plainly: the cooldown counts down a fixed step.
    void FixedUpdate()
    {
        playerDamageCooldown -= 0.02f;
    }
}

public class EnemyIdentifier : MonoBehaviour
{
    public string overrideFullName;
    public float totalSpeedModifier = 1f;
}

public class Gutterman : MonoBehaviour
{
    public int difficulty;
    public EnemyIdentifier eid;
    public Animator anim;
    public NavMeshAgent nma;
    public bool slowMode;
    public float defaultMovementSpeed;
    public float windupSpeed;
    public float trackingSpeed;
    public float trackingSpeedMultiplier;
    public float defaultTrackingSpeed;

    void Start()
    {
        SetSpeed();
    }

    public void GetValues()
    {
        eid = GetComponent<EnemyIdentifier>();
        anim = GetComponent<Animator>();
        nma = GetComponent<NavMeshAgent>();
    }

    // The game's own, plainly; kept out of line so that the patch reaches the call from Start.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void SetSpeed()
    {
        GetValues();
        defaultMovementSpeed = 10f * eid.totalSpeedModifier;
        nma.speed = defaultMovementSpeed;
        trackingSpeedMultiplier = 1f;
    }
}

public class EndlessEnemy : ScriptableObject
{
    public GameObject prefab;
}

public class PrefabDatabase : ScriptableObject
{
    public EndlessEnemy[] specialEnemies;
}

public class EndlessGrid : MonoBehaviour
{
    public PrefabDatabase prefabs;

    void Start()
    {
    }
}

public class SpawnableObject : ScriptableObject
{
}

public class SpawnableObjectsDatabase : ScriptableObject
{
    public SpawnableObject[] enemies;
}

public class SpawnMenu : MonoBehaviour
{
    public SpawnableObjectsDatabase objects;

    void Awake()
    {
    }
}
