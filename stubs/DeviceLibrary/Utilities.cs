// Stands in for the outside library's general utilities: a binding list and a value holder.
using System.ComponentModel;

namespace RALMEDEX.Utilities
{
    public class SortableBindingList<T> : BindingList<T>
    {
    }
}

namespace RALMEDEX.Utilities.DotNetProgrammingConstructs
{
    /// <summary>
    /// A named value; it starts at the default value and only holds it in memory.
    /// </summary>
    public class Property<T>
    {
        public Property(string name, T defaultValue, bool saveLastValue)
        {
            Value = defaultValue;
        }

        public T Value { get; set; }
    }
}
