// Stand-in for Data Bind (Slash.Unity.DataBind), not the library: the data side, contexts whose
// values live in properties with a change event.
namespace Slash.Unity.DataBind.Core.Data
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Base of the data contexts that the views bind to.
    /// </summary>
    public abstract class Context
    {
    }

    public class Property<T>
    {
        private T value;

        public Property()
        {
        }

        public Property(T value)
        {
            this.value = value;
        }

        public event Action ValueChanged;

        public T Value
        {
            get
            {
                return this.value;
            }
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                {
                    return;
                }
                this.value = value;
                this.ValueChanged?.Invoke();
            }
        }
    }

    public class Collection<T> : List<T>
    {
    }
}
