/*
 * Three modes with implicit values 0 to 2; the default is Disallow.
 */
namespace Dazzle.Model
{
  public enum CredUIMode
  {
    Disallow,
    OnlyIfAppPickerIsOpen,
    Allow
  }
}
