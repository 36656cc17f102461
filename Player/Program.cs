// The start: runs the app's frames and passes typed commands in as the phone's touches and keys.
using System;
using System.IO;
using UnityEngine;
using iGUI;

public class Player
{
	string lastScreen;

	public static int Main(string[] args)
	{
		Engine.Verbose = Array.IndexOf(args, "--verbose") >= 0;
		Player player = new Player();
		player.Start();
		string line;
		while ((line = Console.ReadLine()) != null)
			if (!player.Run(line))
				break;
		return 0;
	}

	public void Start()
	{
		Scene.Build();
		Engine.RunUntilIdle();
		Show(false);
	}

	// Prints the screen when it changed (or always); returns the text.
	public string Show(bool always)
	{
		string screen = iGUIRoot.instance.screenText();
		if (always || screen != lastScreen)
			Engine.Output.WriteLine(screen);
		return lastScreen = screen;
	}

	// One typed command; false on quit.
	public bool Run(string line)
	{
		string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return true;
		try
		{
			switch (words[0])
			{
				case "quit": return false;
				case "screen": Show(true); return true;
				case "tap": element(words[1]).simulateTap(); break;
				case "type":
					element(words[1]).simulateTap();
					Engine.RunUntilIdle();
					if (TouchScreenKeyboard.Current == null || !TouchScreenKeyboard.Current.active)
						throw new InvalidOperationException("no keyboard opened for " + words[1]);
					TouchScreenKeyboard.Current.text = words.Length > 2 ? words[2] : "";
					Engine.Frame();
					TouchScreenKeyboard.Current.Done();
					break;
				case "select": ((iGUIDropDownList)element(words[1])).simulateSelect(words[2]); break;
				case "back": Input.SimulateKeyDown("escape"); break;
				case "resume": Engine.Pause(true); Engine.Pause(false); break; // the phone leaves the app and comes back to it
				case "swipe":
					GestureManager.gestureId = words[1] == "right" ? 1 : 2;
					Input.SimulateTouches(new Touch { phase = TouchPhase.Moved });
					Engine.Frame();
					Input.SimulateTouches(new Touch { phase = TouchPhase.Ended });
					GestureManager.gestureId = 0;
					break;
				case "push": ScratchBehaviour.scratchInstance.onPushPayload(line.Trim().Substring(5)); break; // the phone's notification service hands in a payload
				case "wait":
					if (words.Length > 1)
						for (int i = int.Parse(words[1]); i > 0; i--)
							Engine.Frame();
					break;
				default: throw new InvalidOperationException("unknown command: " + words[0]);
			}
		}
		catch (Exception e)
		{
			Engine.Output.WriteLine("! " + e.Message);
		}
		Engine.RunUntilIdle();
		Show(false);
		return true;
	}

	static iGUIElement element(string name)
	{
		iGUIElement element = iGUIRoot.FindElement(name);
		if (element == null)
			throw new InvalidOperationException("nothing named " + name + " on the screen");
		return element;
	}
}
