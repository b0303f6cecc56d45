// Stand-in for Unity's UnityEngine.Events (Unity can't be had here): events with inspector listeners (target and method
// name, copied with Instantiate) and runtime listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        private List<(Object target, string method, object argument)> _persistent = new List<(Object, string, object)>();

        // Stand-in-only: a listener set in the inspector, the target's method by name, with its argument if it takes one.
        public void AddPersistentListener(Object target, string methodName, object argument = null) =>
            _persistent.Add((target, methodName, argument));

        internal UnityEventBase Copy(Func<Object, Object> remap)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            copy._persistent = _persistent.Select(p => (remap(p.target), p.method, p.argument)).ToList();
            return copy;
        }

        protected void InvokePersistent(object[] dynamicArguments)
        {
            foreach (var (target, method, argument) in _persistent.ToList())
            {
                if (target == null) continue;
                var methods = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(m => m.Name == method).ToList();
                var one = methods.FirstOrDefault(m => m.GetParameters().Length == 1);
                if (one != null) one.Invoke(target, new[] { argument ?? dynamicArguments.FirstOrDefault() });
                else methods.FirstOrDefault(m => m.GetParameters().Length == 0)?.Invoke(target, null);
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => _calls.Add(call);
        /// <summary>
        /// Removes only the first matching listener in this stub; Unity's RemoveListener removes
        /// every registered copy of the same listener.
        /// </summary>
        public void RemoveListener(UnityAction call) => _calls.Remove(call);
        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (var call in _calls.ToList()) call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => _calls.Add(call);
        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (var call in _calls.ToList()) call(arg0);
        }
    }
}
