/*
 * Loads an asset bundle from the plugin's own folder on Awake, applies Harmony patches on Start,
 * and in Update spawns one beam parented to the camera in non-menu scenes, once the bundle has
 * been confirmed at the main menu. The spawned beam carries a BeamID marker so the BeamgunBeam
 * prefixes can tell it apart from the game's beams. Other patches append bundle assets to the
 * endless-mode and spawn-menu enemy arrays, and replace Gutterman speed setup for enemies named
 * "Crabbytank". The static tcbundle is shared by all of them, and each bundle-dependent step is
 * skipped while it is null.
 */
using BepInEx;
using System;
using System.IO;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.AddressableAssets;

namespace BigSillyGutterman
{
    /// <summary>
    /// Empty marker component; the Harmony prefixes check whether a BeamgunBeam's object has it to
    /// find the beam this plugin spawned.
    /// </summary>
    class BeamID : MonoBehaviour
    {

    }
    [BepInPlugin("modmaker.bigsillygutterman", "BigSillyGutterman", "1.0.0")]
    public class MainCode : BaseUnityPlugin
    {
        public static void SendHudMessage(string msg, int delay, bool silent)
        {
            MonoSingleton<HudMessageReceiver>.Instance.SendHudMessage(msg, "", "", delay, silent);
        }

        public static T Fetch<T>(string name)
        {
            // WaitForCompletion blocks until the Addressables load finishes, so the asset can be
            // used as soon as this returns.
            return Addressables.LoadAssetAsync<T>(name).WaitForCompletion();
        }
        /// <summary>
        /// With autofill, "CrabbyTankData.asset" is looked up as
        /// "assets/formods/crabbytank/CrabbyTankData.asset"; without it, name must already be the
        /// full bundle path. tcbundle must be loaded first.
        /// </summary>
        public static T FetchFromBundle<T>(string name, bool autofill = false) where T : UnityEngine.Object
        {
            if (autofill == false)
            {
                return tcbundle.LoadAsset<T>(name);
            }
            else
            {
                return tcbundle.LoadAsset<T>("assets/formods/crabbytank/" + name);
            }
        }
        public static void SetLayerRecursive(GameObject gobject, string layername)
        {
            gobject.layer = LayerMask.NameToLayer(layername);
            // Iterating a Transform visits only its direct children; the recursive call then
            // handles grandchildren and deeper.
            foreach (Transform i in gobject.transform)
            {
                i.gameObject.layer = LayerMask.NameToLayer(layername);
                if (i.GetComponentInChildren<Transform>() != null) SetLayerRecursive(i.gameObject, layername);
            }
        }
        public Vector3 Shake(Vector3 originpos, Vector3 pos, float shakeamt)
        {
            Vector3 shakedir = pos + new Vector3(UnityEngine.Random.Range(-shakeamt, shakeamt), UnityEngine.Random.Range(-shakeamt, shakeamt), UnityEngine.Random.Range(-shakeamt, shakeamt));
            // Each axis is clamped to within 0.01 of originpos, so a large shakeamt mostly picks a
            // direction: with origin and pos at 0 and a random x of 0.7, x becomes 0.01.
            shakedir = new Vector3(Mathf.Clamp(shakedir.x, originpos.x - 0.01f, originpos.x + 0.01f), Mathf.Clamp(shakedir.y, originpos.y - 0.01f, originpos.y + 0.01f), Mathf.Clamp(shakedir.z, originpos.z - 0.01f, originpos.z + 0.01f));
            return shakedir;
        }
        public static void Log(string log, int type = 1)
        {
            // Any type other than 1, 2 or 3 logs nothing.
            if (type == 1) Debug.Log(log);
            else if (type == 2) Debug.LogWarning(log);
            else if (type == 3) Debug.LogError(log);
        }




        /// <summary>
        /// Keeps the missing-bundle HUD message to a single showing.
        /// </summary>
        bool cansendmessage = true;
        /// <summary>
        /// When the beam object is destroyed, Unity's equality makes this compare equal to null, so
        /// Update builds a new one.
        /// </summary>
        public static GameObject beam;
        public static BeamgunBeam bgbeam;

        // == Plugin PreStart == //
        public void Awake()
        {
            // The bundle is static, so it is loaded only if no earlier Awake has loaded it.
            if (tcbundle == null)
            {
                // The bundle file must sit next to the plugin DLL.
                var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                tcbundle = AssetBundle.LoadFromFile(Path.Combine(dir, "bigsillygutter"));

                Log("Got bundle " + tcbundle, 1);
                if (tcbundle != null)
                {
                    // Logs every asset path in the bundle, which shows the exact names
                    // FetchFromBundle must be given.
                    for (int i = 0; i < tcbundle.GetAllAssetNames().Length; i++)
                    {
                        Log(tcbundle.GetAllAssetNames()[i], 1);
                    }
                }

            }

            if (tcbundle == null)
            {
                Log("Failed to catch BigSillyGutter bundle", 3);
            }



            Log("kaboom (bigsillygutter loaded)");
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnLoaded;
        }
        public void OnLoaded(Scene scene, LoadSceneMode mode)
        {
        }
        public void Start()
        {
            // PatchAll applies every HarmonyPatch class in this assembly, here the nested Patches
            // class.
            var harmonyInstance = new Harmony("modmaker.BigSillyGutterPatches");
            harmonyInstance.PatchAll();
        }
        /// <summary>
        /// Set only at the main menu with the bundle present and never reset, so if the bundle is
        /// missing, no beam is ever spawned.
        /// </summary>
        static bool candoshit = false;
        public static AssetBundle tcbundle;
        // == End PreStart == // -

        // == Plugin Update == //
        public void Update()
        {
            // The check waits for the main menu, where the HUD message can be shown.
            if (!candoshit && SceneHelper.CurrentScene == "Main Menu")
            {
                if (tcbundle != null)
                {
                    candoshit = true;
                }
                else if (cansendmessage)
                {
                    SendHudMessage("Bigsillygutter failed to load. Assetbundle does not exist or is in wrong folder. Please follow README install instructions.", 0, false);
                    cansendmessage = false;
                }
            }
            if (candoshit && SceneHelper.CurrentScene != "Main Menu")
            {
                // Parenting to the camera makes the beam follow the view without per-frame
                // positioning.
                if (beam == null)
                {
                    Transform camtransform = MonoSingleton<CameraController>.instance.transform;
                    GameObject beamprefab = Fetch<GameObject>("Assets/Prefabs/Unused/BeamgunBeam.prefab");
                    beam = Instantiate(beamprefab, camtransform.position, camtransform.rotation, camtransform);
                    bgbeam = beam.GetComponent<BeamgunBeam>();
                    bgbeam.beamWidth = 0f;
                    bgbeam.beamCheckSpeed = 0f;
                    // Without this marker, both prefixes would treat the beam like the game's own
                    // beams.
                    beam.AddComponent<BeamID>();
                }
            }
        }
        static bool canswitchstate = true;
        [HarmonyPatch]
        public class Patches
        {
            /// <summary>
            /// These flags are never reset, so each injection runs only the first time its patched
            /// method runs after launch.
            /// </summary>
            static bool injectedEndless = false;
            static bool injectedSpawnmenu = false;
            [HarmonyPrefix]
            [HarmonyPatch(typeof(BeamgunBeam), "FixedUpdate")]
            public static bool BeamFixedUpdatePatch(BeamgunBeam __instance)
            {
                // Returning true runs the original FixedUpdate, so it runs for the tagged beam and
                // is skipped for every other BeamgunBeam.
                if (__instance.GetComponent<BeamID>())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            [HarmonyPrefix]
            [HarmonyPatch(typeof(BeamgunBeam), "Update")]
            public static bool BeamUpdatePatch(BeamgunBeam __instance)
            {
                // Untagged beams run the original Update; the tagged beam gets the body below, and
                // returning false at the end skips the original.
                if (!__instance.GetComponent<BeamID>())
                {
                    return true;
                }
                else
                {
                    // A zero fakeStartPoint is treated as unset, and the line then starts at the
                    // line's own transform.
                    if (__instance.fakeStartPoint != Vector3.zero)
                    {
                        __instance.line.SetPosition(0, __instance.fakeStartPoint);
                    }
                    else
                    {
                        __instance.line.SetPosition(0, __instance.line.transform.position);
                    }
                    // If the raycast misses, the hit particle faces back along the beam.
                    Vector3 hitNormal = __instance.transform.forward * -1f;
                    RaycastHit raycastHit;
                    LayerMask mask = LayerMaskDefaults.Get(LMD.Environment);
                    // Big enemies are added to the mask only while canHitPlayer is set and the
                    // cooldown has run out; this body only draws positions and applies no damage.
                    if (__instance.canHitPlayer && __instance.playerDamageCooldown <= 0f)
                    {
                        mask = LayerMaskDefaults.Get(LMD.EnvironmentAndBigEnemies);
                    }
                    // Unlimited range; trigger colliders are ignored.
                    if (Physics.Raycast(__instance.transform.position, __instance.transform.forward, out raycastHit, float.PositiveInfinity, mask, QueryTriggerInteraction.Ignore))
                    {
                        __instance.hitPosition = raycastHit.point;
                        hitNormal = raycastHit.normal;
                    }
                    else
                    {
                        // On a miss, the line ends 100 units ahead of the beam.
                        __instance.hitPosition = __instance.transform.position + __instance.transform.forward * 100f;
                    }
                    __instance.line.SetPosition(1, __instance.hitPosition);
                    __instance.hitParticle.transform.position = __instance.hitPosition;
                    __instance.hitParticle.transform.forward = hitNormal;
                    return false;
                }
            }
            [HarmonyPrefix]
            [HarmonyPatch(typeof(Gutterman), "SetSpeed")]
            public static bool CrabbyPatch(Gutterman __instance)
            {
                // Enemies with any other overrideFullName run the original SetSpeed.
                if (__instance.GetComponent<EnemyIdentifier>().overrideFullName == "Crabbytank")
                {

                    __instance.GetValues();
                    // Difficulty 2 and higher share the last branch. The speeds are then scaled:
                    // difficulty 1 with totalSpeedModifier 1.5 gives anim 1.35, movement 67.5 (nav
                    // speed 33.75 in slowMode) and windup 1.125.
                    if (__instance.difficulty == 0)
                    {
                        __instance.anim.speed = 0.8f;
                        __instance.defaultMovementSpeed = 40f;
                        __instance.windupSpeed = 0.5f;
                    }
                    else if (__instance.difficulty == 1)
                    {
                        __instance.anim.speed = 0.9f;
                        __instance.defaultMovementSpeed = 45f;
                        __instance.windupSpeed = 0.75f;
                    }
                    else
                    {
                        __instance.anim.speed = 1f;
                        __instance.defaultMovementSpeed = 50f;
                        __instance.windupSpeed = 1f;
                    }
                    __instance.anim.speed *= __instance.eid.totalSpeedModifier;
                    __instance.defaultMovementSpeed *= __instance.eid.totalSpeedModifier;
                    __instance.nma.speed = (__instance.slowMode ? (__instance.defaultMovementSpeed / 2f) : __instance.defaultMovementSpeed);
                    __instance.windupSpeed *= __instance.eid.totalSpeedModifier;
                    // Negative difficulties fall to the final 0.35 branch.
                    if (__instance.difficulty > 2)
                    {
                        __instance.trackingSpeedMultiplier = 1f;
                    }
                    else if (__instance.difficulty == 2)
                    {
                        __instance.trackingSpeedMultiplier = 0.8f;
                    }
                    else if (__instance.difficulty == 1)
                    {
                        __instance.trackingSpeedMultiplier = 0.5f;
                    }
                    else
                    {
                        __instance.trackingSpeedMultiplier = 0.35f;
                    }
                    __instance.defaultTrackingSpeed = 1f;
                    // trackingSpeed is raised to at least 1 but never lowered.
                    if (__instance.trackingSpeed < __instance.defaultTrackingSpeed)
                    {
                        __instance.trackingSpeed = __instance.defaultTrackingSpeed;
                    }

                    // Returning false skips the original SetSpeed for this enemy.
                    return false;
                }
                else
                {
                    return true;
                }
            }
            [HarmonyPostfix]
            [HarmonyPatch(typeof(EndlessGrid), "Start")]
            public static void OnStart(EndlessGrid __instance, ref PrefabDatabase ___prefabs)
            {
                Debug.Log("try inject gutter");
                if (!injectedEndless && tcbundle != null)
                {
                    injectedEndless = true;
                    var oldEnemies = ___prefabs.specialEnemies;
                    // The old entries are copied into an array one slot longer, and the bundle
                    // entry goes in the last slot.
                    var newEnemies = new EndlessEnemy[oldEnemies.Length + 1];
                    Array.Copy(oldEnemies, newEnemies, oldEnemies.Length);
                    newEnemies[oldEnemies.Length] = MainCode.FetchFromBundle<EndlessEnemy>("CrabbyTankData.asset", true);
                    ___prefabs.specialEnemies = newEnemies;
                    Debug.Log("injected gutter: " + MainCode.FetchFromBundle<EndlessEnemy>("CrabbyTankData.asset", true).prefab);
                }

            }
            /// <summary>
            /// Runs before SpawnMenu.Awake, so the original Awake sees the extended enemies array;
            /// a void prefix never skips the original.
            /// </summary>
            [HarmonyPrefix]
            [HarmonyPatch(typeof(SpawnMenu), "Awake")]
            public static void InjectSpawnmenu(ref SpawnableObjectsDatabase ___objects)
            {
                if (injectedSpawnmenu || tcbundle == null) return;
                injectedSpawnmenu = true;
                var oldEnemies = ___objects.enemies;
                var newEnemies = new SpawnableObject[oldEnemies.Length + 1];
                Array.Copy(oldEnemies, newEnemies, oldEnemies.Length);
                newEnemies[newEnemies.Length - 1] = MainCode.FetchFromBundle<SpawnableObject>("CrabbySpawnable.asset", true);
                ___objects.enemies = newEnemies;


            }
        }

        // == End plugin update == //
    }
}
