/*
 * Keeps a list of lines and a typed prompt, and renders them into the TextMesh held by UI.console,
 * which is fetched in Awake, so UI must sit on the same object. Open fills the lines and sets
 * open. While open, Update consumes Input.inputString character by character and runs a command on
 * each newline or carriage return. The commands read and set PlayerControl's sensitivity and
 * inversion. exit loads the level passed to Open, or unpauses through UI.Instance when none was
 * given.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The console shown while paused, written into UI's console text: the mission, the mail and the
/// settings, through typed commands.
/// </summary>
public class InGameConsole : MonoBehaviour {
	private const int maxLines = 20;
	
	/// <summary>
	/// The count is static, so it survives level loads. It is shown only once it is above zero.
	/// </summary>
	public static int PlayerDeaths;
	
	public string[] mission = new string[0];
	public string[] mail = new string[0];
	public bool open;
	public bool firstTimeEnabled = true;
	
	private TextMesh text;
	private string nextLevel;
	private string prompt = "";
	private List<string> lines = new List<string>();
	
	void Awake() {
		text = GetComponent<UI>().console;
	}
	
	public void Open(string nextLevel) {
		open = true;
		this.nextLevel = nextLevel;
		lines.Clear();
		// A null nextLevel means a pause mid-mission, so the mission is shown. Otherwise the level
		// is won and exit moves on.
		if (nextLevel == null) {
			lines.AddRange(mission);
		} else {
			lines.Add("Mission accomplished. Type exit to go on.");
		}
		if (PlayerDeaths > 0) {
			lines.Add(string.Format("You have died {0} times.", PlayerDeaths));
		}
		lines.Add("Type help for the commands.");
		show();
	}
	
	public void Close() {
		open = false;
		firstTimeEnabled = false;
	}
	
	void Update() {
		if (!open) {
			return;
		}
		// Backspace on an empty prompt does nothing. Program's type command ends its text with a
		// newline, so each command runs in that same frame.
		foreach (char c in Input.inputString) {
			if (c == '\b') {
				if (prompt.Length > 0) {
					prompt = prompt.Substring(0, prompt.Length - 1);
				}
			} else if (c == '\n' || c == '\r') {
				string command = prompt;
				prompt = "";
				run(command);
			} else {
				prompt += c;
			}
		}
		show();
	}
	
	private void run(string command) {
		lines.Add("> " + command);
		// Words are lowercased with empty entries dropped, so "  Invert   ON " works. A blank line
		// gives the verb "", which is only echoed.
		string[] words = command.Trim().ToLowerInvariant().Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
		string verb = words.Length > 0 ? words[0] : "";
		int value;
		if (verb == "help" && words.Length == 1) {
			lines.Add("help, mission, mail, sensitivity [N], invert [on|off], exit");
		} else if (verb == "mission" && words.Length == 1) {
			lines.AddRange(mission.Length > 0 ? mission : new[] { "No mission." });
		} else if (verb == "mail" && words.Length == 1) {
			lines.AddRange(mail.Length > 0 ? mail : new[] { "No mail." });
		} else if (verb == "sensitivity" && words.Length == 1) {
			lines.Add("Sensitivity: " + PlayerControl.GetSensitivity());
		} else if (verb == "sensitivity" && words.Length == 2 && int.TryParse(words[1], out value)) {
			PlayerControl.SetSensitivity(value);
			lines.Add("Sensitivity: " + value);
		} else if (verb == "invert" && words.Length == 1) {
			lines.Add("Inverted: " + (PlayerControl.GetInverted() ? "on" : "off"));
		} else if (verb == "invert" && words.Length == 2 && (words[1] == "on" || words[1] == "off")) {
			PlayerControl.SetInverted(words[1] == "on");
			lines.Add("Inverted: " + words[1]);
		} else if (verb == "exit" && words.Length == 1) {
			if (nextLevel != null) {
				Application.LoadLevel(nextLevel);
			} else {
				UI.Instance.Pause(false);
			}
		} else if (verb != "") {
			lines.Add("Unknown command: " + command.Trim());
		}
	}
	
	private void show() {
		// Only the newest lines are kept: with 25 lines, the first 5 are removed.
		if (lines.Count > maxLines) {
			lines.RemoveRange(0, lines.Count - maxLines);
		}
		text.text = string.Join("\n", lines.ToArray()) + "\n> " + prompt;
	}
}
