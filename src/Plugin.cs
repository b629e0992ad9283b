/*
 * Lets the local player hide the drawn helmet and cape while they stay equipped, with two config
 * flags that hotkeys can flip. A Harmony prefix on SetupVisEquipment passes the two Humanoid
 * fields to Concealment.Hide, which blanks them before the game builds the visuals, and the
 * finalizer puts the saved items back afterwards. Any change to either flag, and each spawn of the
 * local player, reruns SetupEquipment by reflection so the look updates at once. Awake must run
 * first, since the patches and Refresh read the static entries it binds.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace GearVisibility
{
    [BepInPlugin("local.valheim.gearvisibility", "Gear Visibility", "1.0.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        private static ManualLogSource log;

        private static ConfigEntry<bool> hideHelmet;
        private static ConfigEntry<bool> hideCape;
        private static ConfigEntry<KeyboardShortcut> helmetKey;
        private static ConfigEntry<KeyboardShortcut> capeKey;

        /// <summary>
        /// The ref accessors let Hide write null straight into the private fields. The cape lives
        /// in m_shoulderItem.
        /// </summary>
        private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> HelmetItem =
            AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_helmetItem");

        private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> CapeItem =
            AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_shoulderItem");

        private void Awake()
        {
            log = Logger;

            hideHelmet = Config.Bind("Visibility", "HideHelmet", false,
                "Hide your helmet on your character. It stays equipped and keeps its stats.");
            hideCape = Config.Bind("Visibility", "HideCape", false,
                "Hide your cape on your character. It stays equipped and keeps its stats.");

            helmetKey = Config.Bind("Hotkeys", "ToggleHelmet", KeyboardShortcut.Empty,
                "Key that shows or hides your helmet. Empty means no key.");
            capeKey = Config.Bind("Hotkeys", "ToggleCape", KeyboardShortcut.Empty,
                "Key that shows or hides your cape. Empty means no key.");

            hideHelmet.SettingChanged += (_, __) => Refresh();
            hideCape.SettingChanged += (_, __) => Refresh();

            // Looked up once. If the lookup fails, Refresh quietly does nothing.
            setupEquipment = AccessTools.Method(typeof(Humanoid), "SetupEquipment");

            new Harmony("local.valheim.gearvisibility").PatchAll(typeof(Plugin).Assembly);
            Logger.LogInfo("Gear Visibility loaded.");
        }

        private void Update()
        {
            // Ignores hotkeys while chat, the console, text input or a menu is open, so typing a
            // bound key does not toggle anything.
            if (Player.m_localPlayer == null || IsTyping()) return;

            if (helmetKey.Value.IsDown()) Flip(hideHelmet, "Helmet");
            if (capeKey.Value.IsDown()) Flip(hideCape, "Cape");
        }

        private static bool IsTyping()
        {
            return (Chat.instance != null && Chat.instance.HasFocus())
                || Console.IsVisible() || TextInput.IsVisible() || Menu.IsVisible();
        }

        private static void Flip(ConfigEntry<bool> entry, string name)
        {
            // Setting Value raises SettingChanged, which calls Refresh.
            entry.Value = !entry.Value;
            Player.m_localPlayer?.Message(MessageHud.MessageType.TopLeft,
                name + (entry.Value ? " hidden" : " shown"));
        }

        private static void Refresh()
        {
            Player player = Player.m_localPlayer;
            if (player == null || setupEquipment == null) return;

            // Reflection wraps a thrown exception, so the inner one carries the useful message.
            try { setupEquipment.Invoke(player, null); }
            catch (Exception e) { log.LogWarning("Could not refresh equipment visuals: " + (e.InnerException ?? e).Message); }
        }

        private static System.Reflection.MethodInfo setupEquipment;

        [HarmonyPatch(typeof(Humanoid), "SetupVisEquipment")]
        private static class SetupVisEquipmentPatch
        {
            private static void Prefix(Humanoid __instance, out ItemDrop.ItemData[] __state)
            {
                __state = null;
                // Only the local player is changed. A null state turns the finalizer into a no-op.
                if (__instance == null || __instance != Player.m_localPlayer) return;

                __state = Concealment.Hide(
                    hideHelmet.Value, hideCape.Value,
                    ref HelmetItem(__instance), ref CapeItem(__instance));
            }

            /// <summary>
            /// A finalizer runs even if the original method throws, so the real items are put back
            /// either way.
            /// </summary>
            private static void Finalizer(Humanoid __instance, ItemDrop.ItemData[] __state)
            {
                Concealment.Restore(__state, ref HelmetItem(__instance), ref CapeItem(__instance));
            }
        }

        [HarmonyPatch(typeof(Player), "OnSpawned")]
        private static class OnSpawnedPatch
        {
            private static void Postfix(Player __instance)
            {
                if (__instance == Player.m_localPlayer) Refresh();
            }
        }
    }
}
