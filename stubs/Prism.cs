// Stand-in for Prism (Prism.Core, Prism.Wpf, Prism.Unity), which no registry here serves.
// It holds only the members elvoTor calls, written from those calls.
namespace Prism.Mvvm
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and raises PropertyChanged only when it changed; returns whether it did.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}

namespace Prism.Commands
{
    using System;
    using System.Windows.Input;

    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> executeMethod;

        public DelegateCommand(Action<T> executeMethod)
        {
            this.executeMethod = executeMethod;
        }

        /// <summary>
        /// Handlers are discarded and CanExecute always answers true, so a bound control is never
        /// disabled. Prism's DelegateCommand instead raises this event from RaiseCanExecuteChanged
        /// and asks a canExecute delegate.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public void Execute(T parameter)
        {
            executeMethod(parameter);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return true;
        }

        void ICommand.Execute(object parameter)
        {
            Execute((T)parameter);
        }
    }
}

namespace Prism.Events
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Threading;

    public enum ThreadOption
    {
        /// <summary>
        /// Delivered through the SynchronizationContext that was current when the aggregator was
        /// made, and directly where there was none.
        /// </summary>
        UIThread,
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>
    /// Holds one event object per event type.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new();
        private readonly SynchronizationContext uiContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out EventBase existing))
                {
                    existing = new TEventType { UIContext = uiContext };
                    events.Add(typeof(TEventType), existing);
                }
                return (TEventType)existing;
            }
        }
    }

    public abstract class EventBase
    {
        private readonly List<Func<Delegate>> subscribers = new();

        internal SynchronizationContext UIContext { get; set; }

        /// <summary>
        /// A subscriber that is not kept alive is held, as in Prism, through a weak reference to its
        /// target, and receives nothing once that target is collected.
        /// </summary>
        protected void AddSubscriber(Delegate action, bool keepSubscriberReferenceAlive)
        {
            lock (subscribers)
            {
                subscribers.Add(keepSubscriberReferenceAlive || action.Target == null ? () => action : Weak(action));
            }
        }

        private static Func<Delegate> Weak(Delegate action)
        {
            var target = new WeakReference(action.Target);
            MethodInfo method = action.Method;
            Type type = action.GetType();
            return () => target.Target is object alive ? Delegate.CreateDelegate(type, alive, method) : null;
        }

        protected void PublishToSubscribers(Action<Delegate> call)
        {
            Func<Delegate>[] current;
            lock (subscribers)
            {
                current = subscribers.ToArray();
            }
            foreach (Func<Delegate> subscriber in current)
            {
                Delegate action = subscriber();
                if (action == null)
                {
                    continue;
                }
                if (UIContext == null)
                {
                    call(action);
                }
                else
                {
                    UIContext.Post(_ => call(action), null);
                }
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        /// <summary>
        /// threadOption is ignored and nothing is returned, and such subscribers are called
        /// directly when the aggregator has no SynchronizationContext. Prism instead returns a
        /// SubscriptionToken and throws when UIThread is requested of an aggregator made without a
        /// SynchronizationContext.
        /// </summary>
        public void Subscribe(Action action, ThreadOption threadOption, bool keepSubscriberReferenceAlive = false)
        {
            AddSubscriber(action, keepSubscriberReferenceAlive);
        }

        public void Publish()
        {
            PublishToSubscribers(action => ((Action)action)());
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive = false)
        {
            AddSubscriber(action, keepSubscriberReferenceAlive);
        }

        public void Publish(TPayload payload)
        {
            PublishToSubscribers(action => ((Action<TPayload>)action)(payload));
        }
    }
}

namespace Prism.Unity
{
    using System;
    using System.Windows;
    using global::Unity;

    public abstract class UnityBootstrapper
    {
        public IUnityContainer Container { get; private set; }

        protected DependencyObject Shell { get; set; }

        /// <summary>
        /// Makes the container, configures it, creates the shell and then initializes it.
        /// </summary>
        public void Run()
        {
            Container = new UnityContainer();
            ConfigureContainer();
            Shell = CreateShell();
            if (Shell != null)
            {
                InitializeShell();
            }
        }

        /// <summary>
        /// Empty here, whereas Prism's UnityBootstrapper registers its default services at this
        /// point, the event aggregator among them. A subclass gets only what it registers itself.
        /// </summary>
        protected virtual void ConfigureContainer()
        {
        }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell()
        {
        }

        /// <summary>
        /// Maps fromType to toType only when fromType has no mapping yet.
        /// </summary>
        protected void RegisterTypeIfMissing(Type fromType, Type toType, bool registerAsSingleton)
        {
            if (Container.IsRegistered(fromType))
            {
                return;
            }
            if (registerAsSingleton)
            {
                Container.RegisterSingleton(fromType, toType);
            }
            else
            {
                Container.RegisterType(fromType, toType);
            }
        }
    }
}
