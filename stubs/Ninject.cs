// Stand-in for Ninject, which no registry here serves: a kernel that resolves the bindings its
// modules make, running the factory on each resolve, and once for a singleton.
using System;
using System.Collections.Generic;
using Ninject.Modules;

namespace Ninject
{
    public interface IKernel
    {
        Binding<T> Bind<T>();

        T Get<T>();
    }

    public sealed class Binding<T>
    {
        private Func<IKernel, T> _factory;
        private bool _singleton;
        private bool _created;
        private T _instance;

        public Binding<T> ToMethod(Func<IKernel, T> factory)
        {
            _factory = factory;
            return this;
        }

        public Binding<T> InSingletonScope()
        {
            _singleton = true;
            return this;
        }

        internal T Resolve(IKernel kernel)
        {
            if (!_singleton)
                return _factory(kernel);

            if (!_created)
            {
                _instance = _factory(kernel);
                _created = true;
            }

            return _instance;
        }
    }

    public class StandardKernel : IKernel
    {
        private readonly Dictionary<Type, object> _bindings = new Dictionary<Type, object>();

        public StandardKernel(params NinjectModule[] modules)
        {
            foreach (var module in modules)
            {
                module.Kernel = this;
                module.Load();
            }
        }

        public Binding<T> Bind<T>()
        {
            var binding = new Binding<T>();
            // A repeat Bind replaces the earlier binding here; Ninject keeps both, and Get then
            // fails as ambiguous.
            _bindings[typeof(T)] = binding;
            return binding;
        }

        public T Get<T>()
        {
            if (!_bindings.TryGetValue(typeof(T), out var binding))
                throw new InvalidOperationException($"No binding for {typeof(T)}.");
            return ((Binding<T>)binding).Resolve(this);
        }
    }
}

namespace Ninject.Modules
{
    public abstract class NinjectModule : IDisposable
    {
        public IKernel Kernel { get; internal set; }

        public abstract void Load();

        public Binding<T> Bind<T>() => Kernel.Bind<T>();

        public virtual void Dispose() => Kernel = null;
    }
}
