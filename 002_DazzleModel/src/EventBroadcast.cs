/*
 * Observer contracts: a broadcaster takes subscriptions and Notify calls, and each listener
 * exposes Update.
 */
namespace Dazzle.Model
{
  public interface IEventBroadcaster
  {
    void Subscribe(IEventListener eventListener);
    void UnSubscribe(IEventListener eventListener);
    void Notify();
  }

  public interface IEventListener
  {
    void Update();
  }
}
