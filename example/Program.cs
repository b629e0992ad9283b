// The host's part: loads the plug-in, then runs a frame a line: a key pressed, or "chat" to open or close it.
using System.Reflection;
using GearVisibility;

var plugin = new Plugin();
void Call(string name) => typeof(Plugin).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, null);

Call("Awake");
var player = new Player();
player.Equip(new ItemDrop.ItemData { m_name = "helmet" }, new ItemDrop.ItemData { m_name = "cape" });
Player.m_localPlayer = player;
player.OnSpawned();
Chat.instance = new Chat();

string line;
while ((line = System.Console.ReadLine()) != null)
{
    if (line == "chat") Chat.instance.m_hasFocus = !Chat.instance.m_hasFocus;
    else Keyboard.KeysDown.Add(line);
    Call("Update");
    Keyboard.KeysDown.Clear();
    System.Console.WriteLine("Shown: " + (player.m_visEquipment.m_helmet ?? "none") + " " + (player.m_visEquipment.m_cape ?? "none")
        + "; equipped: " + player.GetHelmet().m_name + " " + player.GetCape().m_name);
}
