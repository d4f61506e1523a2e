// The start: does the host's part. Registers the demo levels, loads the first, and plays them from
// typed commands read from standard input, one a line, printing what the screen shows after each.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program {
	public const string Commands = "commands: look DX DY, click, alt, esc, type TEXT, wait SECONDS";
	
	public static void Main() {
		Start("level1");
		Console.WriteLine(Commands);
		Console.WriteLine(Screen());
		string line;
		while ((line = Console.ReadLine()) != null) {
			Console.WriteLine(Do(line) ? Screen() : Commands);
		}
	}
	
	static Program() {
		Levels.Register();
	}
	
	public static void Start(string level) {
		Application.LoadLevel(level);
		// The level is built after this frame and starts (paused on its console) in the next.
		Application.RunFrame();
		Application.RunFrame();
	}
	
	/// <summary>Sets the input for one command and runs its frames; false for an unknown command.</summary>
	public static bool Do(string command) {
		string[] words = command.Trim().Split(' ');
		float x, y;
		switch (words[0]) {
		case "look":
			if (words.Length != 3 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x) || !float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
				return false;
			Input.axes["Mouse X"] = x;
			Input.axes["Mouse Y"] = y;
			break;
		case "click":
			Input.axes["Primary"] = 1;
			Input.mouseButtonDown = true;
			break;
		case "alt":
			Input.axes["Alternate"] = 1;
			Application.RunFrame();
			break;
		case "esc":
			Input.keysDown.Add(KeyCode.Escape);
			break;
		case "type":
			Input.inputString = command.Trim().Substring(4).Trim() + "\n";
			break;
		case "wait":
			if (words.Length != 2 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x))
				return false;
			for (int i = 1; i < x * 60; i++)
				Application.RunFrame();
			break;
		default:
			return false;
		}
		Application.RunFrame();
		return true;
	}
	
	/// <summary>While paused on the console, its text; else the HUD items shown, the reticle and what it
	/// points at, the compass, the data node counter and the player's HP.</summary>
	public static string Screen() {
		UI ui = UI.Instance;
		if (ui == null)
			return "(loading)";
		if (ui.GetComponent<InGameConsole>().open)
			return ui.console.text;
		string shown = string.Join(" ", ui.GetComponentsInChildren<MeshRenderer>().Where(r => r.enabled && r.transform.parent == ui.transform).Select(r => r.gameObject.name));
		GameObject player = ui.control.player;
		RaycastHit hit;
		string aim = player != null && Physics.Raycast(player.transform.position, ui.transform.forward, out hit, 500, 0x3f00) ? hit.collider.gameObject.name : "nothing";
		return string.Format("HUD: {0} | reticle {1} on {2} | compass {3} | nodes {4} | HP {5}",
			shown, ui.reticle.material.color, aim, ui.compassInner.sharedMaterial.color, ui.dataNodeCounter.text, player != null ? player.GetComponent<Target>().HP : 0);
	}
}
