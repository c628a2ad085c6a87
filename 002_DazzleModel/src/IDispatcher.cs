/*
 * Abstracts a WPF Dispatcher: its thread, its object, Invoke overloads and CheckAccess for
 * checking thread affinity.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace Dazzle.Model
{
  public interface IDispatcher
  {
    Thread Thread { get; }
    Dispatcher DispatcherObject { get; }

    void Invoke(Action a);
    object Invoke(Delegate method);
    object Invoke(Delegate method, object arg);
    bool CheckAccess();
  }
}
