/*
 * Records a match as timed snapshots, stores them as JSON and replays them. StartNewRecording
 * resets the state and registers the heroes. TurnEnds captures a Frame on turn 1 and then once per
 * capture interval, and MatchEnded captures the final turn and stops recording. Serialize thins
 * the frames to fit a size budget and writes them with the hero list, defense and attacker;
 * Deserialize rebuilds them. PrepareReplayPlayback creates one hero visual per recorded hero and
 * freezes animations, DisplayFrame redraws a frame, and StopReplayPlayback undoes this.
 * heroModelsUsed, recordingHeroes, playback heroes and each frame's hero entries share one index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using Boomlagoon.JSON;

public class MatchReplay : MonoBehaviour
{
	public static MatchReplay instance;
	
	/// <summary>
	/// One snapshot. Building entries line up by index with map.buildings, and hero entries with
	/// the recorded heroes.
	/// </summary>
	public class Frame
	{
		public List<Pos> playerBotsPos = new List<Pos>();
		public List<Pos> enemyBotsPos = new List<Pos>();
		public List<Pos> corpsesPos = new List<Pos>();
		public List<BuildingFrame> buildingsFrame = new List<BuildingFrame>();
		public List<HeroFrame> heroesFrame = new List<HeroFrame>();

		private const char SEP = ':';
		private const char ENTRY_SEP = ',';

		public int Positions()
		{
			return playerBotsPos.Count + enemyBotsPos.Count + corpsesPos.Count;
		}

		private static void PosListToBuffer(StringBuilder sb, List<Pos> posList)
		{
			for (int i = 0; i < posList.Count; ++i)
			{
				posList[i].AppendToBuffer(sb);
			}
		}

		private static void ParsePositionsFromString(List<Pos> target, string s)
		{
			// Reading advances two characters per position, so it relies on AppendToBuffer writing
			// exactly two per Pos.
			for (int i = 0; i < s.Length; i += 2)
			{
				Pos pos = Pos.ParseFromString(s, i);
				// Stops at the first position that parses as outOfField.
				if (pos == Pos.outOfField) break;
				target.Add(pos);
			}
		}

		/// <summary>
		/// Writes five ':'-separated sections: player bots, enemy bots, corpses, buildings and
		/// heroes. Positions are concatenated with no separator. A building is written as
		/// "health/state", or "0" when its health is not positive; for example, one intact building
		/// at 75 plus a destroyed one gives "75/1,0". A hero is written as "health/angle/pos", or
		/// as its negative health alone.
		/// </summary>
		public string Serialize()
		{
			StringBuilder sb = new StringBuilder();
			PosListToBuffer(sb, playerBotsPos);
			sb.Append(SEP);
			
			PosListToBuffer(sb, enemyBotsPos);
			sb.Append(SEP);
			
			PosListToBuffer(sb, corpsesPos);
			sb.Append(SEP);

			for (int i = 0; i < buildingsFrame.Count; ++i)
			{
				if (i > 0) sb.Append(ENTRY_SEP);
				BuildingFrame b = buildingsFrame[i];
				if (b.health > 0)
				{
					sb.Append(b.health);
					sb.Append('/');
					sb.Append((int) b.state);
				}
				else
				{
					sb.Append(0);
				}
			}
			sb.Append(SEP);

			for (int i = 0; i < heroesFrame.Count; ++i)
			{
				if (i > 0) sb.Append(ENTRY_SEP);
				HeroFrame h = heroesFrame[i];
				if (h.health >= 0)
				{
					sb.Append(h.health);
					sb.Append('/');
					sb.Append(h.angle);
					sb.Append('/');
					h.pos.AppendToBuffer(sb);
				}
				else
				{
					sb.Append(h.health); // only -1...
				}
			}

			return sb.ToString();
		}

		public static Frame Deserialize(string s, int version)
		{
			Frame f = new Frame();

			string[] sections = s.Split(new char[]{SEP});

			ParsePositionsFromString(f.playerBotsPos, sections[0]);
			ParsePositionsFromString(f.enemyBotsPos, sections[1]);
			ParsePositionsFromString(f.corpsesPos, sections[2]);

			string[] buildings = sections[3].Split(new char[]{ENTRY_SEP});
			for (int i = 0; i < buildings.Length; ++i)
			{
				string[] buildingData = buildings[i].Split(new char[]{'/'});
				int health = int.Parse(buildingData[0]);
				// A zero health always becomes a destroyed default entry, whatever state was
				// saved.
				if (health > 0)
				{
					BuildingState state = (BuildingState) int.Parse(buildingData[1]);
					f.buildingsFrame.Add(new BuildingFrame(health, state));
				}
				else
				{
					f.buildingsFrame.Add(new BuildingFrame());
				}
			}

			string[] heroes = sections[4].Split(new char[]{ENTRY_SEP});
			for (int i = 0; i < heroes.Length; ++i)
			{
				// Empty entries are skipped, so an empty hero section adds no heroes.
				if (string.IsNullOrEmpty(heroes[i])) continue;
				string[] heroData = heroes[i].Split(new char[]{'/'});
				int health = int.Parse(heroData[0]);
				// The health read here is dropped, and the default entry uses -1 to mark an absent
				// hero.
				if (heroData.Length == 1) // {health} only
				{
					f.heroesFrame.Add(new HeroFrame());
				}
				else
				{
					Pos pos = Pos.ParseFromString(heroData[2], 0);
					f.heroesFrame.Add(new HeroFrame(pos,
						int.Parse(heroData[1]), health));
				}
			}
			return f;
		}
	}
	
	public GameMap map;
	public Collection botsCollection;
	
	public List<Frame> frames { get; private set; }

	/// <summary>
	/// With the defaults, playback waits 0.33 × 1.0 = 0.33 seconds per frame.
	/// </summary>
	public static float playFrameIntervalMultiplier = 0.33f;
	public static float captureFrameInterval = 1.0f;
	/// <summary>
	/// While lastTurnSaved holds this value, TurnEnds, MatchEnded and AddHeroToRecording do
	/// nothing.
	/// </summary>
	private static readonly int DISABLED = -9;
	
	private NanoLevelMap lmap;
	private int lastTurnSaved;

	public int attackerHack { get; private set; }

	public class HeroModelInfo
	{
		public NanoBotModel.Type model;
		public int level;
		public bool isEnemy;

		public HeroModelInfo(NanoBotModel.Type model, int level, bool isEnemy)
		{
			this.model = model;
			this.level = level;
			this.isEnemy = isEnemy;
		}
	}
	
	private List<HeroModelInfo> heroModelsUsed;
	private List<NanoBot> recordingHeroes;

	private List<HeroVisual> playbackHeroes;
	private Sprite playerBotSprite;
	private Sprite enemyBotSprite;
	private Sprite corpseSprite;

	private HeroVisual heroVisualPrefab;
	
	void Awake()
	{
		instance = this;
		frames = new List<Frame>();
		recordingHeroes = new List<NanoBot>();
		heroModelsUsed = new List<HeroModelInfo>();
	}
	
	void Start()
	{		
		NanoBotVisual botVisual = map.nanoBotPrefab.GetComponent<NanoBotVisual>();
		playerBotSprite = botVisual.playerSprites.basic[0];
		enemyBotSprite = botVisual.enemySprites.basic[0];
		corpseSprite = botVisual.deadSprite;
		heroVisualPrefab = botVisual.heroPrefab;
	}
	
	
	public bool HasReplay(NanoLevelMap lmap)
	{
		// lmap is set only by StartNewRecording, so a level must match the one recorded.
		return frames != null && frames.Count > 0 && lmap == this.lmap;
	}
	
	public void PrepareReplayPlayback()
	{
		map.ingameReusedContents.SetActive(false);

		// One visual per recorded hero. Animator speed 0 holds each visual in a fixed pose during
		// playback.
		playbackHeroes = new List<HeroVisual>(heroModelsUsed.Count);
		for (int i = 0; i < heroModelsUsed.Count; ++i)
		{
			HeroVisual h = PUtils.CleanInstantiate(heroVisualPrefab, transform);
			h.SetModelVisual(
				map.master.meta.heroVisuals.GetVisuals(heroModelsUsed[i].model),
				heroModelsUsed[i].level, heroModelsUsed[i].isEnemy);
			playbackHeroes.Add(h);
			
			h.heroAnimator.speed = 0;
		}
		
		for (int i = 0; i < map.buildings.Length; ++i)
		{
			Animator[] anims = map.buildings[i].intact.player.GetComponentsInChildren<Animator>();
			for (int j = 0; j < anims.Length; ++j)
			{
				anims[j].speed = 0;
			}
		}

		StartCoroutine(NextFrame(0));
	}
	
	IEnumerator NextFrame(int index)
	{
		// Shows the given frame, then waits one playback interval.
		DisplayFrame(index);
		yield return new WaitForSeconds(playFrameIntervalMultiplier * captureFrameInterval);
	}
	
	public void DisplayFrame(int index)
	{
		// Returns the previous frame's pooled sprites before drawing, so nothing from it remains.
		botsCollection.Clear();
		Frame f = frames[index];
		
		for (int i = 0; i < f.playerBotsPos.Count; ++i)
		{
			InstantiateSprite(playerBotSprite, f.playerBotsPos[i]);
		}
		
		for (int i = 0; i < f.enemyBotsPos.Count; ++i)
		{
			InstantiateSprite(enemyBotSprite, f.enemyBotsPos[i]);
		}
		
		for (int i = 0; i < f.corpsesPos.Count; ++i)
		{
			InstantiateSprite(corpseSprite, f.corpsesPos[i]);
		}

		for (int i = 0; i < f.buildingsFrame.Count; ++i)
		{
			// Pairs entry i with map.buildings[i], so the map must list its buildings in recording
			// order.
			Building b = map.buildings[i];
			b.gameObject.SetActive(f.buildingsFrame[i].state != BuildingState.destroyed);
			// Health was stored as a percentage and is scaled back to 0..1 here.
			b.icon.UpdateHPBar(f.buildingsFrame[i].health / 100.0f);
		}

		for (int i = 0; i < playbackHeroes.Count; ++i)
		{
			HeroVisual h = playbackHeroes[i];
			// Heroes beyond this frame's entries are hidden.
			if (i < f.heroesFrame.Count)
			{
				HeroFrame hf = f.heroesFrame[i];
				h.gameObject.SetActive(hf.health >= 0);
				if (hf.health >= 0)
				{
					h.heroContainer.transform.localEulerAngles = new Vector3(h.heroContainer.transform.localEulerAngles.x,
						hf.angle, h.heroContainer.transform.localEulerAngles.z);
					h.UpdateHeroHealth(hf.health / 100.0f);
					h.transform.localPosition = new Vector2(hf.pos.x, hf.pos.y);
				}
			}
			else
			{
				h.gameObject.SetActive(false);
			}
		}
	}
	
	public void StopReplayPlayback()
	{
		botsCollection.Clear();
		
		// Destroys the hero visuals created under this transform but keeps the bot pool container.
		foreach (Transform child in transform)
		{
			if (child != botsCollection.transform)
			{
				Destroy(child.gameObject);
			}
		}
		
		for (int i = 0; i < map.buildings.Length; ++i)
		{
			Animator[] anims = map.buildings[i].intact.player.GetComponentsInChildren<Animator>();
			for (int j = 0; j < anims.Length; ++j)
			{
				anims[j].speed = 1;
			}
		}
	}

	private void InstantiateSprite(Sprite sprite, Pos pos)
	{
		// Pos coordinates are used directly as local units.
		SpriteRenderer renderer = botsCollection.GetNewObject<SpriteRenderer>();

		renderer.transform.localPosition = new Vector2(pos.x, pos.y);
		renderer.sprite = sprite;
	}

	public enum BuildingState
	{
		destroyed = 0,
		intact = 1
	}
	
	public class BuildingFrame
	{
		public BuildingFrame(int health, BuildingState state)
		{
			this.health = health;
			this.state = state;
		}
		
		/// <summary>
		/// The default is a destroyed building with zero health.
		/// </summary>
		public BuildingFrame()
		{
			health = 0;
			state = BuildingState.destroyed;
		}
		
		public int health;
		public BuildingState state;
	}
	
	public class HeroFrame
	{
		public HeroFrame(Pos pos, int angle, int health)
		{
			this.pos = pos;
			this.angle = angle;
			this.health = health;
		}
		
		public HeroFrame()
		{
			// -1 marks the hero as absent in this frame.
			health = -1;
		}
		
		public Pos pos;
		public int angle;
		public int health;
	}

	private void ClearData()
	{
		frames.Clear();
		recordingHeroes.Clear();
		heroModelsUsed.Clear();
		// attackerHack is reset to NanoPart.emptyHack, so replays without a hack number keep that
		// value.
		attackerHack = NanoPart.emptyHack;
	}
	
	public void StartNewRecording(NanoLevelMap lmap)
	{
		this.lmap = lmap;
		ClearData();
		
		// This must come before the loop, since AddHeroToRecording ignores heroes while recording
		// is disabled.
		lastTurnSaved = 0;

		for (int i = 0; i < map.heroes.Count; ++i)
		{
			AddHeroToRecording(map.heroes[i]);
		}
	}

	public void DisableRecording()
	{
		lastTurnSaved = DISABLED;
	}

	/// <summary>
	/// Heroes added during a match are appended to both lists, so their indexes stay aligned.
	/// </summary>
	public void AddHeroToRecording(NanoBot hero)
	{
		if (lastTurnSaved != DISABLED)
		{
			recordingHeroes.Add(hero);
			heroModelsUsed.Add(new HeroModelInfo(hero.model.btype, hero.Level(), hero.isEnemy));
		}
	}

	public void TurnEnds(int turn)
	{
		if (lastTurnSaved != DISABLED)
		{
			// With captureFrameInterval at 1.0, a frame is saved on turn 1 and on each multiple of
			// TURNS_PER_SECOND.
			if (turn == 1 || turn % (captureFrameInterval * GameMap.TURNS_PER_SECOND) == 0)
			{
				SaveNewFrame();
				lastTurnSaved = turn;
			}
		}
	}
	
	public bool MatchEnded(int turn)
	{
		if (lastTurnSaved != DISABLED)
		{
			// Saves a final frame unless this turn was already captured. Returns true only once
			// per recording.
			if (turn > lastTurnSaved)
			{
				SaveNewFrame();
			}
			lastTurnSaved = DISABLED;
			return true;
		}
		return false;
	}
	
	private void SaveNewFrame()
	{
		Frame f = new Frame();
		
		for (int i = 0; i < map.nanoBots.Length; ++i)
		{
			NanoBot nb = map.nanoBots[i];
			// Corpses are checked first. Heroes are kept out of the bot lists because they are
			// recorded separately.
			if (nb.type == Entity.corpse)
			{
				f.corpsesPos.Add(nb.pos);
			}
			else if (!nb.IsHero())
			{
				if (nb.type == Entity.playerBot)
				{
					f.playerBotsPos.Add(nb.pos);
				}
				else if (nb.type == Entity.enemyBot)
				{
					f.enemyBotsPos.Add(nb.pos);
				}
			}
		}
		
		for (int i = 0; i < map.buildings.Length; ++i)
		{
			Building b = map.buildings[i];
			if (b.IsDestroyed())
			{
				f.buildingsFrame.Add(new BuildingFrame());
			}
			else
			{
				f.buildingsFrame.Add(new BuildingFrame(
					PUtils.RoundToInt(b.DamageValue() * 100),
					BuildingState.intact));
			}
		}
		
		for (int i = 0; i < recordingHeroes.Count; ++i)
		{
			NanoBot nb = recordingHeroes[i];
			// Heroes that are gone or no longer heroes get an absent entry, which keeps hero
			// indexes aligned.
			if (nb != null && nb.IsHero())
			{
				f.heroesFrame.Add(new HeroFrame(nb.pos,
					PUtils.RoundToInt(nb.visual.heroVisual.heroContainer.transform.localEulerAngles.y),
					PUtils.RoundToInt(nb.DamageValue() * 100)));
			}
			else
			{
				f.heroesFrame.Add(new HeroFrame());
			}
		}

		frames.Add(f);
	}


	public JSONObject Serialize(PlayerDefense defense, NanoBotModel[] playerHeroes, int hackUsed)
	{
		JSONObject json = new JSONObject();
		json.Add("version", 4.0);

		JSONArray framesJson = new JSONArray();
		int approximateSize = 0;
		for (int i = 0; i < frames.Count; ++i)
		{
			// Estimates 100 characters per frame plus 2 per position. The step then grows until
			// the estimate divided by step is at most 30000. Example: 120 frames of 200 positions
			// each give 60000, so step 2 keeps every second frame.
			approximateSize += 100 + frames[i].Positions() * 2;
		}
		int step = 1;
		int tryStep = approximateSize;
		while (tryStep > 30000) 
		{
			++step;
			tryStep = approximateSize / step;
		}
		if (NanoMeta.debugLogging)
			Debug.Log("--- approximate size " + approximateSize + " for " + frames.Count + ", used step: " + step);

		for (int i = 0; i < frames.Count; i += step)
		{
			framesJson.Add(frames[i].Serialize());
		}
		
		json.Add("frames", framesJson);
		// With captureFrameInterval at 1.0, kept frames are step seconds apart.
		json.Add("secondsPerFrame", (double) step); 

		JSONArray heroMapJson = new JSONArray();
		// Two array entries per hero: the model type number, then "e" for enemy or "p" for player.
		// Levels are not written here; they are recovered from the defense and attacker snapshots.
		for (int i = 0; i < heroModelsUsed.Count; ++i)
		{
			HeroModelInfo hm = heroModelsUsed[i];
			heroMapJson.Add(((int) hm.model).ToString());
			heroMapJson.Add(hm.isEnemy? "e" : "p");
		}
		json.Add("heroMap", heroMapJson);
		
		json.Add("defense", defense.Serialize());
		
		JSONObject attackerJson = new JSONObject();
		JSONArray attackerHeroesJson = new JSONArray();
		for (int i = 0; i < playerHeroes.Length; ++i)
		{
			NanoBotModel h = playerHeroes[i];
			if (NanoMeta.debugLogging)
				Debug.Log("Adding... " + h.Name());
			// Only elite heroes are written, each tagged with its index in playerHeroes.
			if (h.Elite())
			{
				new EntitySnapShot(h).SerializeTo(attackerHeroesJson, i);
			}
		}
		attackerJson.Add("heroes", attackerHeroesJson);
		
		attackerJson.Add("basicBotLevel", (double) NanoBotModel.basicModel.enemyLevel);
		attackerJson.Add("hackNo", (double) hackUsed);

		json.Add("attacker", attackerJson);

		return json;
	}
	
	private string Compress(string original)
	{
		// Encodes the text as ASCII, compresses it with CLZF and returns Base64, logging the sizes
		// at each stage.
		byte[] originalEncoded = System.Text.Encoding.ASCII.GetBytes(original);
		byte[] compressed = CLZF.Compress(originalEncoded);
		string compressedString = Convert.ToBase64String(compressed);
		
		Debug.LogWarning(original);
		Debug.LogWarning(compressedString);
		
		Debug.LogWarning("original:" + original.Length + " enconded:" + originalEncoded.Length +
			" compressed:" + compressed.Length + " compressedString:" + compressedString.Length);
		
		return compressedString;
	}

	private void UpdateLevel(EntitySnapShot ed, bool isEnemy)
	{
		for (int i = 0; i < heroModelsUsed.Count; ++i)
		{
			HeroModelInfo hm = heroModelsUsed[i];
			// Every entry with the same model and side gets this level.
			if (hm.model == ed.botModel.btype && hm.isEnemy == isEnemy)
			{
				hm.level = ed.botLevel;
			}
		}
	}

	public PlayerDefense Deserialize(JSONObject json)
	{
		int version = PUtils.GetInt(json, "version");
		ClearData();

		bool hasHeroMap = false;
		if (version > 3)
		{
			JSONArray heroMapJson = json.GetArray("heroMap");
			for (int i = 0; i < heroMapJson.Length; ++i)
			{
				// The i++ reads the model and the inner index the side, so each loop pass consumes
				// one pair.
				NanoBotModel.Type model = (NanoBotModel.Type) int.Parse(heroMapJson[i++].Str);
				string side = heroMapJson[i].Str;
				heroModelsUsed.Add(new HeroModelInfo(model, 0, side == "e"));
				hasHeroMap = true;
			}
		}
		
		PlayerDefense defense = PlayerDefense.Deserialize(json.GetObject("defense"));
		// update level based on defense heroes
		for (int i = 0; i < defense.heroSetups.Count; ++i)
		{
			EntitySnapShot es = defense.heroSetups[i];
			// Replays at version 3 or below carry no hero map, so the list is rebuilt from the
			// defense heroes (enemy) and then the attacker heroes.
			if (!hasHeroMap)
				heroModelsUsed.Add(new HeroModelInfo(es.botModel.btype, es.botLevel, true));
			else
				UpdateLevel(es, true);
		}
		
		JSONObject attackerJson = json.GetObject("attacker");
		JSONArray attackerSpecsJson = attackerJson.GetArray("heroes");
		
		// EntitySnapShot.Deserialize advances i through ref, so the loop has no increment of its
		// own.
		for (int i = 0; i < attackerSpecsJson.Length; )
		{
			EntitySnapShot es = EntitySnapShot.Deserialize(attackerSpecsJson, true, ref i);
			if (!hasHeroMap)
				heroModelsUsed.Add(new HeroModelInfo(es.botModel.btype, es.botLevel, false));
			else
				UpdateLevel(es, false);
		}
		
		if (attackerJson.ContainsKey("hackNo"))
		{
			attackerHack = PUtils.GetInt(attackerJson, "hackNo");
		}
		
		JSONArray framesJson = json.GetArray("frames");
		for (int i = 0; i < framesJson.Length; ++i)
		{
			frames.Add(Frame.Deserialize(framesJson[i].Str, version));
		}	
		
		if (NanoMeta.debugLogging) 
			Debug.Log("Deserialized replay with " + frames.Count + " frames");

		return defense;
	}

}
