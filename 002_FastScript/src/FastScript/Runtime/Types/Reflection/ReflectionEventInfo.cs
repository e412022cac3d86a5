/*
 * Lets scripts subscribe to a .NET event. Each target object has one DelegateWrapper, which
 * collects the script handlers in a ScriptDelegate and owns a single native delegate; a static
 * event with a null target uses this instance. That native delegate is attached to the event when
 * the first script handler arrives, and detached, with the wrapper dropped, when the last one
 * leaves. Changes to the wrapper table happen under one lock.
 */
using System;
using System.Collections.Generic;

namespace FastScript.Runtime.Types
{
    internal class ReflectionEventInfo : EventInfo
    {
        private DelegateInfo _eventHandlerType;
        private readonly object _lock;
        private Dictionary<object, DelegateWrapper> _wrappers;


        public System.Reflection.EventInfo Event { get; }

        public override DelegateInfo EventHandlerType
        {
            // Resolved on first use and cached; the as-cast yields null when ToType does not
            // return a DelegateInfo, and a null result is looked up again on the next read.
            get => _eventHandlerType ?? (_eventHandlerType = this.ToType(Event.EventHandlerType) as DelegateInfo);
        }

        public override string Name => Event.Name;

        public override TypeInfo DeclaringType => Parent as TypeInfo;

        public override Modifiers Modifiers => Event.AddMethod.IsStatic ? Modifiers.Public | Modifiers.Static : Modifiers.Public;

        private DelegateWrapper GetWrapper(object target)
        {
            lock (_lock)
            {
                if (_wrappers == null)
                {
                    _wrappers = new Dictionary<object, DelegateWrapper>();
                }
                // A null target is keyed by this instance, so all handlers of a static event share
                // one wrapper.
                if (!_wrappers.TryGetValue(target ?? this, out var wrapper))
                {
                    wrapper = new DelegateWrapper(this);
                    _wrappers.Add(target ?? this, wrapper);
                }
                return wrapper;
            }
        }

        public override void AddHandler(object target, ScriptDelegate d)
        {
            lock (_lock)
            {
                var wrapper = GetWrapper(target);
                if (wrapper.Count == 0)
                {
                    this.Event.AddEventHandler(target, wrapper.NativeDelegate);
                }
                wrapper.Add(d);
            }
        }

        public override void RemoveHandler(object target, ScriptDelegate d)
        {
            lock (_lock)
            {
                // If no wrapper existed for target, one is created here, and with its count at
                // zero the branch below removes it again.
                var wrapper = GetWrapper(target);
                wrapper.Remove(d);
                if (wrapper.Count == 0)
                {
                    this.Event.RemoveEventHandler(target, wrapper.NativeDelegate);
                    _wrappers.Remove(target ?? this);
                }
            }
        }


        public ReflectionEventInfo(RuntimeObject parent, System.Reflection.EventInfo ev) : base(parent)
        {
            _lock = new object();
            Event = ev;
            this.AddToScope();
        }


        private class DelegateWrapper
        {
            private readonly ScriptDelegate _delegate;

            public Delegate NativeDelegate { get; }

            private void Handler(object sender, EventArgs e)
            {
                // Forwards sender and e to the ScriptDelegate as a two-element argument array.
                _delegate.Invoke(new object[] { sender, e });
            }

            public int Count => _delegate.Count;

            public void Add(ScriptDelegate d)
            {
                this._delegate.Add(d);
            }

            public void Remove(ScriptDelegate d)
            {
                _delegate.Remove(d);
            }

            public DelegateWrapper(ReflectionEventInfo owner)
            {
                _delegate = new ScriptDelegate(owner);
                Action<object, EventArgs> h = Handler;
                // Binds Handler to this wrapper as an instance of the event's own handler type;
                // Delegate.CreateDelegate throws ArgumentException when that type cannot bind to a
                // method taking object and EventArgs.
                NativeDelegate = Delegate.CreateDelegate(owner.Event.EventHandlerType, this, h.Method);
            }
        }
    }
}
