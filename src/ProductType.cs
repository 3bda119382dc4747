/// <summary>
/// Different IAP products within NANO total.
/// </summary>
public enum ProductType
{
  /// <summary>
  /// none is 0, the default for an unset field.
  /// </summary>
  none = 0,
  tokens = 1,
  daily = 2
}
