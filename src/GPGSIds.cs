/// <summary>
/// Game play game service tracking ids.
/// </summary>
public static class GPGSIds
{
  /// <summary>
  /// Achievement ids handed to the games service. Because these are const fields, each value is
  /// copied into calling code at compile time, so changing one needs the callers rebuilt.
  /// </summary>
  public const string achievement_killing_machine = "ACHIEVEMENT_KILLING_MACHINE_ID";
  public const string achievement_savior_of_mankind = "ACHIEVEMENT_SAVIOR_OF_MANKIND_ID";
  public const string achievement_circus_acrobat = "ACHIEVEMENT_CIRCUS_ACROBAT_ID";
  public const string achievement_untouchable = "ACHIEVEMENT_UNTOUCHABLE_ID";
  public const string achievement_event_horizon = "ACHIEVEMENT_EVENT_HORIZON_ID";
  public const string achievement_slice_and_dice = "ACHIEVEMENT_SLICE_AND_DICE_ID";
  public const string achievement_emperor_of_machine_death = "ACHIEVEMENT_EMPEROR_OF_MACHINE_DEATH_ID";
  public const string achievement_warp_9_scotty = "ACHIEVEMENT_WARP_9_SCOTTY_ID";
  public const string achievement_kindergarten_cop = "ACHIEVEMENT_KINDERGARTEN_COP_ID";
  public const string achievement_dont_tread_on_me = "ACHIEVEMENT_DONT_TREAD_ON_ME_ID";
  public const string achievement_quantum_break = "ACHIEVEMENT_QUANTUM_BREAK_ID";
  public const string achievement_retail_therapy = "ACHIEVEMENT_RETAIL_THERAPY_ID";
  public const string achievement_sandstorm = "ACHIEVEMENT_SANDSTORM_ID";
  public const string achievement_picnic_in_the_park = "ACHIEVEMENT_PICNIC_IN_THE_PARK_ID";
  public const string achievement_hyperdrive = "ACHIEVEMENT_HYPERDRIVE_ID";
  public const string achievement_robocide = "ACHIEVEMENT_ROBOCIDE_ID";
  public const string achievement_warped = "ACHIEVEMENT_WARPED_ID";
  public const string achievement_the_bigger_they_are = "ACHIEVEMENT_THE_BIGGER_THEY_ARE_ID";
  public const string achievement_its_raining_death = "ACHIEVEMENT_ITS_RAINING_DEATH_ID";
  /// <summary>
  /// The values are plain strings, so the compiler cannot catch a mistyped id; only the string
  /// itself links a report to its achievement.
  /// </summary>
  public const string achievement_reforged_tagteam = "ACHIEVEMENT_REFORGED_TAGTEAM_ID";

  // Leaderboards
  public const string leaderboard_warp_score = "LEADERBOARD_WARP_SCORE_ID";
}
