using System;

namespace MivoVan.Annotations
{
    /// <summary>
    /// Marks the method that raises PropertyChanged, for code analysis; it has no effect at run
    /// time. ParameterName names the parameter that carries the property name, when there is one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        public NotifyPropertyChangedInvocatorAttribute() { }

        public NotifyPropertyChangedInvocatorAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; }
    }
}
