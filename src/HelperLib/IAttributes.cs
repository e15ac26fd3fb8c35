using System.Collections.Generic;

namespace HelperLib
{
    /// <summary>
    /// An object whose parameters are listed and reached by name, so that the properties dialog,
    /// copying and saving can read and write them.
    /// </summary>
    public interface IAttributes
    {
        string Name { get; set; }
        List<ControlParameter> Parameters { get; }
        object getParameter(string name);
        void setParameter(string name, object value);
    }
}
