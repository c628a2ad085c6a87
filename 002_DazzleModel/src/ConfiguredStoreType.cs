/*
 * Six store types numbered 0 to 5; the default value is SERVER_TYPE_CLOUD, not UNKNOWN.
 */
namespace Dazzle.Model
{
  public enum ConfiguredStoreType
  {
    SERVER_TYPE_CLOUD,
    AM_SERVER_TYPE_STOREFRONT,
    AM_SERVER_TYPE_GATEWAY_ADVANCED,
    AM_SERVER_TYPE_GATEWAY_BASIC,
    AM_SERVER_TYPE_GATEWAY,
    AM_SERVER_TYPE_UNKNOWN
  }
}
