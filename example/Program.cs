using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The start: builds the room, then runs frames of 1/60 s from commands typed one a line, until
// `quit` or the end of input. Sounds and log lines are printed as they come.
Room.Build();
EngineHost.Frame(EngineHost.FrameTime);

string line;
while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    if (Console.IsInputRedirected) Console.WriteLine("> " + line.Trim());

    string name = words.Length > 1 ? words[1] : "";
    float number = 0f;
    bool hasNumber = words.Length > 2 ? float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out number)
        : float.TryParse(name, NumberStyles.Float, CultureInfo.InvariantCulture, out number);

    switch (words[0])
    {
        case "quit":
            return;
        case "look":
            Console.Write(EngineHost.Screen());
            break;
        case "click":
            if (!EngineHost.Click(name)) Console.WriteLine("no object named '" + name + "'");
            break;
        case "point":
            if (!EngineHost.Point(name)) Console.WriteLine("no object named '" + name + "'");
            break;
        case "key":
            if (Enum.TryParse(name, true, out KeyCode key) && key != KeyCode.None) EngineHost.Key(key);
            else Console.WriteLine("unknown key '" + name + "'");
            break;
        case "wait":
            if (hasNumber) EngineHost.Run(number);
            else Console.WriteLine("wait takes seconds");
            break;
        case "slide":
            Slider slider = EngineHost.Find(name, false)?.GetComponent<Slider>();
            if (slider != null && hasNumber) slider.value = number;
            else Console.WriteLine("no slider named '" + name + "', or no value");
            break;
        case "select":
            TMP_Dropdown dropdown = EngineHost.Find(name, false)?.GetComponent<TMP_Dropdown>();
            if (dropdown != null && hasNumber) dropdown.value = (int)number;
            else Console.WriteLine("no dropdown named '" + name + "', or no index");
            break;
        case "focus":
            EngineHost.Focus();
            break;
        default:
            Console.WriteLine("unknown command '" + words[0] + "': click, point, key, wait, slide, select, focus, look, quit");
            break;
    }
}
