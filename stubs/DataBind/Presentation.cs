// Stand-in for Data Bind (Slash.Unity.DataBind), not the library: the view side, bindings and the
// setters, getters, providers and commands that work through them. A binding holds its value
// itself; a setter's, getter's or command's Target left empty is the component of that type on the
// same object.
namespace Slash.Unity.DataBind.Core.Presentation
{
    using System;
    using UnityEngine;

    [Serializable]
    public class DataBinding
    {
        private object value;

        public event Action<object> ValueChanged;

        public object Value
        {
            get
            {
                return this.value;
            }
            set
            {
                if (Equals(this.value, value))
                {
                    return;
                }
                this.value = value;
                this.ValueChanged?.Invoke(value);
            }
        }
    }

    public abstract class DataBindingOperator : MonoBehaviour
    {
        /// <summary>
        /// A change of an added binding's value reaches OnBindingValueChanged.
        /// </summary>
        protected void AddBinding(DataBinding binding)
        {
            binding.ValueChanged += this.OnBindingValueChanged;
        }

        protected void RemoveBinding(DataBinding binding)
        {
            binding.ValueChanged -= this.OnBindingValueChanged;
        }

        protected virtual void OnBindingValueChanged(object newValue)
        {
        }
    }

    /// <summary>
    /// Provides a value to the bindings that listen to ValueChanged; a change of one of its own
    /// bindings makes it update the value.
    /// </summary>
    public abstract class DataProvider : DataBindingOperator
    {
        public event Action<object> ValueChanged;

        public abstract object Value { get; }

        protected abstract void UpdateValue();

        protected void OnValueChanged(object newValue)
        {
            this.ValueChanged?.Invoke(newValue);
        }

        protected override void OnBindingValueChanged(object newValue)
        {
            this.UpdateValue();
        }
    }
}

namespace Slash.Unity.DataBind.Foundation.Setters
{
    using Slash.Unity.DataBind.Core.Presentation;
    using UnityEngine;

    public abstract class ComponentSingleSetter<TComponent, TData> : DataBindingOperator where TComponent : Component
    {
        public TComponent Target;

        public DataBinding Data;

        protected virtual void Awake()
        {
            if (this.Target == null)
            {
                this.Target = this.GetComponent<TComponent>();
            }
            this.AddBinding(this.Data);
            this.Data.ValueChanged += this.OnObjectValueChanged;
        }

        protected virtual void OnDestroy()
        {
            this.Data.ValueChanged -= this.OnObjectValueChanged;
            this.RemoveBinding(this.Data);
        }

        protected abstract void OnValueChanged(TData newValue);

        private void OnObjectValueChanged(object newValue)
        {
            this.OnValueChanged(newValue is TData ? (TData)newValue : default(TData));
        }
    }
}

namespace Slash.Unity.DataBind.Foundation.Providers.Getters
{
    using Slash.Unity.DataBind.Core.Presentation;
    using UnityEngine;

    /// <summary>
    /// Provides a value read from a component, whenever the component reports a change.
    /// </summary>
    public abstract class ComponentSingleGetter<TComponent, TData> : DataProvider where TComponent : Component
    {
        public TComponent Target;

        public override object Value
        {
            get { return this.GetValue(this.Target); }
        }

        protected virtual void Awake()
        {
            if (this.Target == null)
            {
                this.Target = this.GetComponent<TComponent>();
            }
            this.AddListener(this.Target);
        }

        protected virtual void OnDestroy()
        {
            this.RemoveListener(this.Target);
        }

        protected abstract void AddListener(TComponent target);

        protected abstract void RemoveListener(TComponent target);

        protected abstract TData GetValue(TComponent target);

        protected void OnTargetValueChanged()
        {
            this.UpdateValue();
        }

        protected override void UpdateValue()
        {
            this.OnValueChanged(this.Value);
        }
    }
}

namespace Slash.Unity.DataBind.UI.Unity.Commands
{
    using System;
    using Slash.Unity.DataBind.Core.Presentation;
    using UnityEngine;
    using UnityEngine.Events;

    /// <summary>
    /// Calls the bound command, the delegate in the Command binding, when its event fires.
    /// </summary>
    public abstract class UnityEventCommandBase<T> : DataBindingOperator where T : Component
    {
        public T Target;

        public DataBinding Command;

        protected virtual void Awake()
        {
            if (this.Target == null)
            {
                this.Target = this.GetComponent<T>();
            }
            this.RegisterListeners(this.Target);
        }

        protected virtual void OnDestroy()
        {
            this.RemoveListeners(this.Target);
        }

        protected abstract void RegisterListeners(T target);

        protected abstract void RemoveListeners(T target);

        protected void OnEvent()
        {
            (this.Command.Value as Delegate)?.DynamicInvoke();
        }
    }

    public abstract class UnityEventCommand<T> : UnityEventCommandBase<T> where T : Component
    {
        protected abstract UnityEvent GetEvent(T target);

        protected override void RegisterListeners(T target)
        {
            this.GetEvent(target).AddListener(this.OnEvent);
        }

        protected override void RemoveListeners(T target)
        {
            this.GetEvent(target).RemoveListener(this.OnEvent);
        }
    }
}
