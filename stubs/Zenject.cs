// Stand-in for Zenject: a small container with only the members this project calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Zenject {
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Method)]
    public class InjectAttribute : Attribute {
        public object Id { get; set; }
    }

    public interface IInitializable {
        void Initialize();
    }

    public class DiContainer {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        readonly Dictionary<(Type, object), object> instances = new Dictionary<(Type, object), object>();

        public DiContainer() {
            BindInstance(this);
        }

        public void BindInstance(object instance, object id = null) {
            instances[(instance.GetType(), id)] = instance;
        }

        public T Resolve<T>() {
            return (T) Resolve(typeof(T), null);
        }

        // An unbound class is made once and stored before it is injected, so two classes may inject each other.
        object Resolve(Type type, object id) {
            // Zenject itself throws when a type has no binding; this stub instead creates any
            // class on demand and keeps that one instance.
            if(!instances.TryGetValue((type, id), out object instance)) {
                instance = Activator.CreateInstance(type, true);
                instances[(type, id)] = instance;
                Inject(instance);
            }
            return instance;
        }

        public void Inject(object instance) {
            for(Type type = instance.GetType(); type != null; type = type.BaseType) {
                foreach(FieldInfo field in type.GetFields(Members | BindingFlags.DeclaredOnly)) {
                    InjectAttribute inject = field.GetCustomAttribute<InjectAttribute>();
                    if(inject != null) {
                        field.SetValue(instance, Resolve(field.FieldType, inject.Id));
                    }
                }
            }
            foreach(MethodInfo method in instance.GetType().GetMethods(Members)) {
                if(method.GetCustomAttribute<InjectAttribute>() != null) {
                    method.Invoke(instance, null);
                }
            }
        }
    }
}
