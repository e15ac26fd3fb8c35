using System;
using LiveForm;

namespace HelperLib
{
    public static class ControlFactory
    {
        /// <summary>
        /// A new instance of the control's type, made through its public parameterless
        /// constructor, with every listed parameter copied over from the original.
        /// </summary>
        public static ILiveFormControl CloneCtrl(ILiveFormControl control)
        {
            var clone = (ILiveFormControl) Activator.CreateInstance(control.GetType());
            foreach (ControlParameter parameter in control.Parameters)
                clone.setParameter(parameter.Name, control.getParameter(parameter.Name));
            return clone;
        }
    }
}
