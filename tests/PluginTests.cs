/*
 * These tests run the plug-in's Awake once for the whole class through reflection, after seeding a
 * config file that binds ToggleHelmet to F7 and redirecting console output into one shared writer,
 * so tests can check both log text and the saved file. Tests reach the plug-in's settings by
 * binding the same section and key again, which returns the entry already bound, and they simulate
 * a frame by holding keys during one Update call. Because settings, the local player and the
 * output are shared, each test first sets the values it depends on.
 */
using System.IO;
using System.Reflection;
using GearVisibility;
using Xunit;

// One class: the plug-in's settings and patches are static.
public class PluginTests
{
    private const string ConfigPath = "BepInEx/config/local.valheim.gearvisibility.cfg";
    private static readonly StringWriter output = new StringWriter();
    private static readonly Plugin plugin;

    static PluginTests()
    {
        System.Console.SetOut(output);
        Directory.CreateDirectory("BepInEx/config");
        // F7 must survive loading: the first test checks it in the file and every Press("F7")
        // depends on it.
        File.WriteAllText(ConfigPath, "[Hotkeys]\nToggleHelmet = F7\n");
        plugin = new Plugin();
        Call("Awake");
    }

    private static void Call(string name) => typeof(Plugin).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, null);

    /// <summary>
    /// Once the plug-in has bound the key, the default and description given here are ignored and
    /// the existing entry comes back.
    /// </summary>
    private static BepInEx.Configuration.ConfigEntry<bool> Setting(string key) => plugin.Config.Bind("Visibility", key, false, "");

    private static Player Spawn()
    {
        var player = new Player();
        player.Equip(new ItemDrop.ItemData { m_name = "helmet" }, new ItemDrop.ItemData { m_name = "cape" });
        Player.m_localPlayer = player;
        player.OnSpawned();
        return player;
    }

    private static void Press(string key)
    {
        Keyboard.KeysDown.Add(key);
        Call("Update");
        // Clearing stops the key from still counting as held in later Update calls.
        Keyboard.KeysDown.Clear();
    }

    [Fact]
    public void LoadWritesTheSettingsKeepingTheFilesValues()
    {
        string text = File.ReadAllText(ConfigPath);
        foreach (string line in new[] { "[Visibility]\n# Hide your helmet", "HideHelmet = ", "HideCape = ", "[Hotkeys]\n# Key that", "ToggleHelmet = F7\n", "ToggleCape = \n" })
            Assert.Contains(line, text);
        Assert.Contains("Gear Visibility loaded.", output.ToString());
    }

    [Fact]
    public void HidesOnlyTheLocalPlayersPieceWhileItStaysEquipped()
    {
        Setting("HideHelmet").Value = false;
        Setting("HideCape").Value = true;
        var player = Spawn();
        var other = new Player();
        // The other player wears the very same cape item, so hiding must depend on the player, not
        // the item.
        other.Equip(null, player.GetCape());

        Assert.Equal(("helmet", null, "cape"), (player.m_visEquipment.m_helmet, player.m_visEquipment.m_cape, player.GetCape().m_name));
        Assert.Equal("cape", other.m_visEquipment.m_cape);
    }

    [Fact]
    public void SpawnAppliesTheSettings()
    {
        Setting("HideHelmet").Value = true;

        Assert.Null(Spawn().m_visEquipment.m_helmet);
    }

    [Fact]
    public void HotkeyFlipsRedrawsAndSavesOnlyWhileNothingIsTyped()
    {
        Setting("HideHelmet").Value = false;
        bool hideCape = Setting("HideCape").Value;
        var player = Spawn();

        Press("F7");
        Assert.Null(player.m_visEquipment.m_helmet);
        Assert.Contains("TopLeft: Helmet hidden", output.ToString());
        Assert.Contains("HideHelmet = True", File.ReadAllText(ConfigPath));

        // ToggleCape is empty in the file, so F8 matches no hotkey; the later F7 presses, with
        // chat focused and then with no local player, must also do nothing, leaving HideHelmet
        // true from the first press.
        Press("F8");
        Chat.instance = new Chat { m_hasFocus = true };
        Press("F7");
        Chat.instance = null;
        Player.m_localPlayer = null;
        Press("F7");
        Assert.Equal((true, hideCape), (Setting("HideHelmet").Value, Setting("HideCape").Value));
    }

    [Fact]
    public void LiveChangeRedrawsAndAFailedRedrawIsLoggedWithItemsKept()
    {
        var player = Spawn();
        Setting("HideCape").Value = false;
        Assert.Equal("cape", player.m_visEquipment.m_cape);

        // With no visuals object the redraw throws a null reference, which the plug-in must log as
        // a warning while the cape stays equipped.
        player.m_visEquipment = null;
        Setting("HideCape").Value = true;
        Assert.Contains("[Warning: Gear Visibility] Could not refresh equipment visuals: Object reference", output.ToString());
        Assert.Equal("cape", player.GetCape().m_name);
    }
}
