namespace Calvanix.LANNORIA.Mobile.Models
{
  /// <summary>
  /// AdditiveMinutes is -1 and sits outside the positive sequence of server codes.
  /// </summary>
  public enum PackageType
  {
    AdditiveMinutes = -1,
    Minutes = 1,
    Seconds = 2,
    Messages = 3,
    TrafficPrice = 4,
    ClientBalance = 5,
    ReceivedAndSentDataPackages = 6,
    ReceivedOrSentDataPackages = 7,
    Unknown = 0,
    Voice = 8,
    Voice_Base,
    Data,
    Data_Base,
    SMS,
    Currency,
    BonusCurrency,
    MBytes,
    Smart,
    MinuteIncoming,
    MbyteDay,
    MbyteMonth,
    Kbyte,
    Byte,
    TrafficAll,
    TrafficOthers,
    OwnBrandVoice,
    TextMessages,
    OutgoingMultimediaMessages,
    IncomingMultimediaMessages,
    Megabytes,
    FreeResourceMegabytes,
    GigaBytes,
    MBitPerSec,
    KBitPerSec
  }
}
