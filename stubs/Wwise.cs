// Stand-in for the Wwise sound engine and the IDs file its sound bank generates. No audio: each
// posted event is printed by its name; a game parameter keeps its last value.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AkSoundEngine {
	public static Dictionary<uint, float> parameters = new Dictionary<uint, float>();

	public static void PostEvent(uint id, GameObject source) {
		Console.WriteLine("sound " + typeof(AK.EVENTS).GetFields().First(f => (uint)f.GetValue(null) == id).Name);
	}

	public static void SetRTPCValue(uint id, float value) { parameters[id] = value; }
}

public class AkInitializer : MonoBehaviour {
	public static AkInitializer ms_Instance;

	void Awake() {
		ms_Instance = this;
	}
}

namespace AK {
	public class EVENTS {
		public const uint PAUSE = 1, PLAY_ALARM_SET = 2, PLAY_BEEP_BAD = 3, PLAY_BEEP_GOOD = 4, PLAY_FOOTSTEP = 5,
			PLAY_HEADSHOT = 6, PLAY_HEADSHOT_PLAYER = 7, PLAY_HURT = 8, PLAY_LASER = 9, PLAY_LOCK = 10,
			PLAY_MUSIC_01 = 11, PLAY_START_SESSION = 12, RESUME = 13, STOP_ALL = 14;
	}

	public class GAME_PARAMETERS {
		public const uint DANGER = 1;
	}
}
