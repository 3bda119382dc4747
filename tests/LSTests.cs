/*
 * Tests the localisation table LS: picking the locale from the device language with an English
 * fallback, the result for missing keys, number formatting under another culture, and that texts
 * built from game data all find their keys. Each test sets the UI culture and re-runs FirstInit;
 * Dispose puts back both cultures and re-runs it, so later tests see the starting locale.
 */
using System;
using System.Globalization;
using Xunit;

public class LSTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test, so these fields hold the cultures found before
	/// that test.
	/// </summary>
	readonly CultureInfo culture = CultureInfo.CurrentCulture;
	readonly CultureInfo uiCulture = CultureInfo.CurrentUICulture;

	static void InitWithDeviceLanguage(string name)
	{
		// LS takes its locale from this culture at FirstInit, so the culture is set first.
		CultureInfo.CurrentUICulture = new CultureInfo(name);
		LS.FirstInit(null);
	}

	public void Dispose()
	{
		CultureInfo.CurrentCulture = culture;
		CultureInfo.CurrentUICulture = uiCulture;
		LS.FirstInit(null);
	}

	// A switch from the settings window's language list, and one to the language in use: SettingsTests.
	[Fact]
	public void DeviceLanguageIsTakenIfTheTableHasItElseEnglish()
	{
		// The region part is dropped: "de-AT" gives the "de" table.
		InitWithDeviceLanguage("de-AT");
		Assert.Equal("de", LS.locale);
		Assert.Equal("Zurück", LS.Get("ui.button.back"));

		InitWithDeviceLanguage("fr-FR");
		Assert.Equal("en", LS.locale);
		Assert.Equal("Back", LS.Get("ui.button.back"));
		// A language the table lacks is refused, and the locale stays as it was.
		Assert.False(LS.UpdateLocale("fr"));
		Assert.Equal("en", LS.locale);
	}

	[Fact]
	public void MissingKeyShowsTheKey()
	{
		InitWithDeviceLanguage("en-US");

		Assert.False(LS.HasKey("w.no.such.key"));
		Assert.Equal("w.no.such.key", LS.Get("w.no.such.key"));
		Assert.Equal("w.no.such.key", LS.Format("w.no.such.key", 3));
	}

	[Fact]
	public void FormatFillsPlaceholdersWhateverTheCulture()
	{
		InitWithDeviceLanguage("en-US");
		// German writes 4.5 as "4,5", so the expected "4.5" shows Format ignores the current
		// culture.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");

		Assert.Equal("Freezes enemies at the target for 4.5 s.", LS.Format("core.skill.tank.0.desc", 0, 4.5f));
	}

	// a key the table lacks comes back as itself: lower-case words joined by dots
	static void Resolved(string text)
	{
		Assert.DoesNotMatch(@"^[a-z]+\.[A-Za-z0-9_.]+$", text);
	}

	[Fact]
	public void BuiltKeysResolve()
	{
		InitWithDeviceLanguage("en-US");

		foreach (NanoBotModel model in NanoBotModel.models)
		{
			Resolved(model.Name());
			Resolved(model.LongInfo());
			if (model.Elite())
			{
				Resolved(model.HeroAttackInfo());
				for (int i = 0; i < NanoBotModel.SKILLS; i++)
				{
					Resolved(model.HeroSkillTitle(i));
					Resolved(model.HeroSkillShortDescription(i, 1));
					Resolved(model.SkillUpgradeEffect(i));
				}
			}
		}
		foreach (NanoHack hack in NanoHack.hacks)
		{
			Resolved(hack.Name());
			Resolved(hack.Description(0));
		}
		foreach (MetaMission mission in MetaMission.dailyMissions)
			Resolved(mission.Name());
		foreach (Achievement achievement in Achievement.achievements)
			Resolved(achievement.Description());
		foreach (TrainerOverlay.Id id in Enum.GetValues(typeof(TrainerOverlay.Id)))
			Assert.True(id == TrainerOverlay.Id.none || LS.HasKey("trainer." + id), id.ToString());
		// The world's number goes into its name, and the second argument does not.
		Assert.Equal("Planet 7", new NanoWorld(7, "nowhere").Name());
		Resolved(NanoPart.Name(NanoPart.GearNo(3, 1)));
		Resolved(NanoPart.Description((int)NanoPart.Core.warp_shard));
	}
}
