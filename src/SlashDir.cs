/// <summary>
/// Three directions numbered 0 to 2; frontward is the default value.
/// </summary>
public enum SlashDir
{
  frontward, leftward, rightward,
}
