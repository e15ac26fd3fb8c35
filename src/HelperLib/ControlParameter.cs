using System;

namespace HelperLib
{
    [Flags]
    public enum EControlParameterOptions
    {
        IsBrowsable = 1,
        IsReadonly = 2
    }

    /// <summary>
    /// Describes one parameter of an IAttributes object: its name, its value type and whether the
    /// properties dialog shows it and lets it be edited.
    /// </summary>
    public class ControlParameter
    {
        private readonly string _name;
        private readonly Type _parameterType;
        private readonly EControlParameterOptions _options;

        /// <summary>
        /// A browsable, writable parameter.
        /// </summary>
        public ControlParameter(string name, Type type)
            : this(name, type, EControlParameterOptions.IsBrowsable)
        {
        }

        public ControlParameter(string name, Type type, EControlParameterOptions options)
        {
            _name = name;
            _parameterType = type;
            _options = options;
        }

        public string Name
        {
            get { return _name; }
        }

        public Type ParameterType
        {
            get { return _parameterType; }
        }

        public bool IsVisible
        {
            get { return (_options & EControlParameterOptions.IsBrowsable) != 0; }
        }

        public bool IsReadonly
        {
            get { return (_options & EControlParameterOptions.IsReadonly) != 0; }
        }

        public string Description { get; set; }
    }
}
