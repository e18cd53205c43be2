/*
 * Date and time display styles, numbered 0 to 11 in declaration order.
 */
namespace Calvanix.LANNORIA.Mobile.Extensions
{
  public enum DateTimeFormat
  {
    DefaultDate,
    RelativeDate,
    RelativeDateTime,
    ValidThroughDate,
    PublishDate,
    OnlyTime,
    D,
    DateMonthNameYear,
    Short,
    ShortNoYear,
    Moscow,
    Widget
  }
}
