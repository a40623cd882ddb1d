/*
 * The example's command line: example [SAVE] [--root DIR] [--toolkit] [--hold KEY]... [--seconds N]
 * [--hover SELECTOR] [--shot FILE]. It starts the plug-in on the save (the sample save by
 * default) and runs frames for N seconds (10 by default); with --hover it then hovers that element,
 * runs one more second and prints the text of #tooltip; with --shot it writes a screenshot.
 */
using System.Globalization;
using InfoPack.Example;
using UnityEngine;

string save = Host.SampleSave, root = Path.GetFullPath("run");
string? hover = null, shot = null;
bool toolkit = false;
double seconds = 10;
var held = new List<KeyCode>();
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--root": root = Path.GetFullPath(args[++i]); break;
        case "--toolkit": toolkit = true; break;
        case "--hold": held.Add(Enum.Parse<KeyCode>(args[++i], true)); break;
        case "--seconds": seconds = double.Parse(args[++i], CultureInfo.InvariantCulture); break;
        case "--hover": hover = args[++i]; break;
        case "--shot": shot = args[++i]; break;
        default: save = Path.GetFullPath(args[i]); break;
    }
}

using var host = new Host(save, root, toolkit, held);
host.Run(seconds);
if (hover != null)
{
    host.View.Hover(hover);
    host.Run(1);
    Console.WriteLine("#tooltip:");
    Console.WriteLine(host.View.Text("#tooltip"));
}
if (shot != null)
    host.View.Screenshot(Path.GetFullPath(shot));
