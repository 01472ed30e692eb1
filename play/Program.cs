/*
 * Runs the game from text commands read on standard input until input ends or Engine.quit is set.
 * Each line is split into words, with a quoted span counting as one word. Run then applies the
 * words to a live UI object found by name, or to the Input table. An exception from a command is
 * printed and the loop goes on, still with its frame. The invariant culture makes float.Parse read
 * a dot as the decimal mark.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

// The start: loads the Menu, then carries out one typed command a line (the host's input), each followed by a frame.
public static class Program
{
	public static void Main()
	{
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Scenes.Register();
		Application.LoadLevel("Menu");
		Engine.Frame();
		string line;
		while (!Engine.quit && (line = Console.ReadLine()) != null)
		{
			// A line such as type ServerNameInput "my  game" gives the words type, ServerNameInput
			// and my  game, with the quotes stripped; any words after the second are joined back
			// with single spaces as rest.
			string[] words = Regex.Matches(line, "\"[^\"]*\"|\\S+").Select(m => m.Value.Trim('"')).ToArray();
			if (words.Length == 0) continue;
			try
			{
				Run(words[0], words.Length > 1 ? words[1] : string.Empty, string.Join(" ", words.Skip(2)));
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
			Engine.Frame();
		}
	}

	static T Find<T>(string name) where T : Component
	{
		GameObject g = GameObject.Find(name);
		T found = g ? g.GetComponent<T>() : null;
		if (!found) Console.WriteLine("no active " + typeof(T).Name + " " + name);
		return found;
	}

	static void Run(string command, string name, string rest)
	{
		switch (command)
		{
			case "click":
				Find<Button>(name)?.onClick.Invoke();
				break;
			case "type":
				InputField field = Find<InputField>(name);
				if (field) field.text = rest;
				break;
			case "pick":
				Dropdown dropdown = Find<Dropdown>(name);
				if (dropdown && dropdown.options.Contains(rest)) dropdown.value = dropdown.options.IndexOf(rest);
				else if (dropdown) Console.WriteLine("no option " + rest);
				break;
			case "tick":
				Toggle toggle = Find<Toggle>(name);
				if (toggle) toggle.isOn = true;
				break;
			case "press":
				Input.Set(name, rest == string.Empty ? 1 : float.Parse(rest));
				break;
			case "release":
				Input.Set(name, 0);
				break;
			case "wait":
				// wait 1 gives 1 / 0.02 = 50 frames: this loop runs 49, and the frame Main runs
				// after every command adds the 50th; a wait under 0.03 s runs none here.
				for (int i = (int)Math.Round(float.Parse(name) / Time.deltaTime); i > 1; i--)
				{
					Engine.Frame();
					Thread.Sleep(20);
				}
				break;
			case "show":
				Console.Write(Engine.Render());
				break;
			case "spawn":
				if (GameManager.instance) NetworkManager.singleton.SpawnPlayer(true);
				else Console.WriteLine("no game to join");
				break;
			default:
				Console.WriteLine("unknown command " + command);
				break;
		}
	}
}
