/// <summary>
/// Values are explicit and grouped by tens with gaps between groups; none is 0, the default, and a
/// group can grow without renumbering the others.
/// </summary>
public enum HackEffect
{
  none = 0,
  acid_resistance = 1,
  turret_resistance = 2,
  emp_resistance = 3,
  explosion_resistance = 4,
  bot_speed = 10,
  bot_drag_speed = 11,
  bot_vs_spawn_points = 12,
  bot_vs_elites = 13,
  bot_home_defender = 14,
  bot_crusader = 15,
  elite_first_cooldown = 20,
  elite_drop_delay = 21,
  base_recycle = 30,
  base_health = 31,
  base_passive_spawn = 32
}
