// Loads the plug-in as the loader does, builds a small level, lets two players join the run under
// way and prints the plug-in's log and where the joiners land.
using TORBEVIK;
using UnityEngine;

Host.LoadPlugin();
Host.Level("Aino", "Bruno", "Cato", "Dana");
Character aino = Host.Scout("Aino", 0f, 0f, 10f);
aino.IsLocal = true;
aino.data.isGrounded = true;
Character bruno = Host.Scout("Bruno", 4f, 0f, -5f);
Host.Scout("Cato", -4f, 0f, -12f);
Host.Scout("Dana", 0f, 0f, -20f).data.dead = true;
System.Console.WriteLine("Aino (local) stands at z 10, Bruno stands at z -5 and sends packets, Cato at z -12 sends none, Dana at z -20 is dead; the campfire is at z 50.");
Host.Frames(4f, bruno);

Character eino = Host.Joiner("Eino", -10f, -40f);
Character frida = Host.Joiner("Frida", 10f, -40f);
Vector3 einoFrom = eino.Center;
Vector3 fridaFrom = frida.Center;
Host.Frames(1f, bruno, eino, frida);
System.Console.WriteLine("Eino:  " + einoFrom + " -> " + eino.Center);
System.Console.WriteLine("Frida: " + fridaFrom + " -> " + frida.Center);
System.Console.WriteLine("Bruno: " + bruno.Center);
