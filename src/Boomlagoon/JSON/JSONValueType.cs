/*
 * Lists the six kinds of value a JSON node can hold.
 */
namespace Boomlagoon.JSON
{
  public enum JSONValueType
  {
    String,
    Number,
    Object,
    Array,
    Boolean,
    Null
  }
}
