namespace Calvanix.LANNORIA.Mobile.Models
{
  /// <summary>
  /// AdditiveMinutes is -1 and sits outside the positive sequence of server codes. A name that
  /// stands for the same kind of package as Messages or Megabytes takes that code.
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
    Data = Megabytes,
    Data_Base = 11,
    SMS = Messages,
    Currency = 13,
    BonusCurrency,
    MBytes = Megabytes,
    Smart = 16,
    MinuteIncoming,
    MbyteDay,
    MbyteMonth,
    Kbyte,
    Byte,
    TrafficAll = Megabytes,
    TrafficOthers = 23,
    OwnBrandVoice,
    TextMessages = Messages,
    OutgoingMultimediaMessages = 26,
    IncomingMultimediaMessages,
    Megabytes,
    FreeResourceMegabytes,
    GigaBytes,
    MBitPerSec,
    KBitPerSec
  }
}
