// Stand-ins for the game's classes that the plug-in patches, and for the engine's keyboard input.
using System.Collections.Generic;

// The host fills this with the names of the keys pressed in the current frame.
public static class Keyboard
{
    public static readonly HashSet<string> KeysDown = new HashSet<string>();
}

public class ItemDrop
{
    public class ItemData
    {
        public string m_name;
    }
}

// Names of the helmet and cape drawn; null for none.
public class VisEquipment
{
    public string m_helmet, m_cape;
}

public class Humanoid
{
    public VisEquipment m_visEquipment = new VisEquipment();
    private ItemDrop.ItemData m_helmetItem, m_shoulderItem;

    public ItemDrop.ItemData GetHelmet() => m_helmetItem;
    public ItemDrop.ItemData GetCape() => m_shoulderItem;

    public void Equip(ItemDrop.ItemData helmet, ItemDrop.ItemData cape)
    {
        m_helmetItem = helmet;
        m_shoulderItem = cape;
        SetupEquipment();
    }

    private void SetupEquipment() => SetupVisEquipment(m_visEquipment);

    protected void SetupVisEquipment(VisEquipment visEq)
    {
        visEq.m_helmet = m_helmetItem?.m_name;
        visEq.m_cape = m_shoulderItem?.m_name;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    // The game's spawn work is not rebuilt.
    public void OnSpawned()
    {
    }

    public void Message(MessageHud.MessageType type, string text) => System.Console.WriteLine(type + ": " + text);
}

public class MessageHud
{
    public enum MessageType
    {
        TopLeft
    }
}

public class Chat
{
    public static Chat instance;
    public bool m_hasFocus;
    public bool HasFocus() => m_hasFocus;
}

public class Console
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class TextInput
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class Menu
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}
