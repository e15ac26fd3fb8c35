/*
 * Keeps a registry of prototype controls keyed by their GUID and makes new instances by cloning
 * those prototypes through ControlFactory. It also keeps a per-GUID counter used to give placed
 * controls names of the form GUID_n. CreateControl raises the counter past a number parsed from a
 * given name, ControlPlaced hands out the next number in design mode, and CopyControls numbers
 * copies from it without changing it. A control must be registered before CreateControl can return
 * it. ControlPlaced and ControlRemoved are wired to the inner panel's events and forward to the
 * owning LiveFormPanel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using HelperLib;

namespace LiveForm
{
    internal class ControlHandler
    {
        private readonly LiveFormPanel _liveForm;
        /// <summary>
        /// Next free name suffix for each GUID; an entry appears only once a control with that GUID
        /// has been named or placed.
        /// </summary>
        private readonly Dictionary<string, long> _controlCounter = new Dictionary<string, long>();
        /// <summary>
        /// One prototype instance per GUID; the controls returned by CreateControl and CopyControls
        /// are clones made from these.
        /// </summary>
        private readonly Dictionary<String, ILiveFormControl> _registeredControls = new Dictionary<string, ILiveFormControl>();

        public ControlHandler(LiveFormPanel liveForm)
        {
            _liveForm = liveForm;
        }

        public bool IsControlRegistered(Type controlType)
        {
            if (controlType.IsClass && !controlType.IsAbstract && typeof(ILiveFormControl).IsAssignableFrom(controlType))
            {
                // A throwaway instance is built only to read its GUID, so the type needs a public
                // parameterless constructor or Activator throws.
                var tmpControl = (ILiveFormControl) Activator.CreateInstance(controlType);
                if (_registeredControls.ContainsKey(tmpControl.GUID))
                    return true;
            }
            return false;
        }

        public bool IsControlRegistered(ILiveFormControl control)
        {
            Type controlType = control.GetType();
            if (controlType.IsClass && !controlType.IsAbstract && typeof(ILiveFormControl).IsAssignableFrom(controlType))
            {
                if (_registeredControls.ContainsKey(control.GUID))
                    return true;
            }
            return false;
        }

        public void RegisterControl(Type controlType)
        {
            if (controlType.IsClass && !controlType.IsAbstract && typeof(ILiveFormControl).IsAssignableFrom(controlType))
            {
                // Same construction rule as above: the instance created here becomes the stored
                // prototype.
                var tmpControl = (ILiveFormControl) Activator.CreateInstance(controlType);
                RegisterControl(tmpControl);
            }
            else
                throw new Exception("Control can't be registered");
        }

        public void RegisterControl(ILiveFormControl control)
        {
            Type controlType = control.GetType();
            if (controlType.IsClass && !controlType.IsAbstract && typeof(ILiveFormControl).IsAssignableFrom(controlType))
            {
                // A second registration with the same GUID throws rather than replacing the first
                // prototype.
                if (!_registeredControls.ContainsKey(control.GUID))
                    _registeredControls.Add(control.GUID, control);
                else
                    throw new Exception("Control with this GUID already registered");
            }
            else
                throw new Exception("Control can't be registered");
        }

        /// <summary>
        /// Stops at the first type that fails; types registered before it stay registered.
        /// </summary>
        public void RegisterControls(List<Type> controls)
        {
            foreach (Type control in controls)
                RegisterControl(control);
        }

        public ReadOnlyDictionary<String, ILiveFormControl> RegisteredControls
        {
            get { return new ReadOnlyDictionary<string, ILiveFormControl>(_registeredControls); }
        }

        public ILiveFormControl CreateControl(string guid)
        {
            return CreateControl(guid, null);
        }

        /// <summary>
        /// Returns null for an unknown GUID.
        /// </summary>
        public ILiveFormControl CreateControl(string guid, string name)
        {
            ILiveFormControl control = null;
            if (RegisteredControls.ContainsKey(guid))
            {
                control = ControlFactory.CloneCtrl(_registeredControls[guid]);

                // A clone with no minimum size gets 15 by 15 pixels, so resizing cannot shrink it
                // below that.
                if (((Control) control).MinimumSize.IsEmpty)
                    ((Control) control).MinimumSize = new Size(15, 15);

                if (name != null)
                {
                    if (!_controlCounter.ContainsKey(guid))
                        _controlCounter.Add(guid, 0);
                    control.Name = name;
                    // Takes the text after the last underscore. For "G_7" that is "7"; with no
                    // underscore LastIndexOf gives -1 and the whole name is taken, TryParse fails
                    // and guidCounter is 0.
                    var nameNumber = name.Substring(name.LastIndexOf('_') + 1, name.Length - name.LastIndexOf('_') - 1);
                    long guidCounter;
                    Int64.TryParse(nameNumber, out guidCounter);
                    // The counter only grows: loading "G_7" while it is 3 raises it to 8, so later
                    // placements do not reuse 7.
                    if (_controlCounter[guid] < guidCounter + 1)
                        _controlCounter[guid] = guidCounter + 1;
                }
            }
            return control;

        }

        /// <summary>
        /// Numbers copies from the shared counter without advancing it. With the counter for G at
        /// 3, two copied G controls become G_3 and G_4, and the counter itself stays 3.
        /// </summary>
        public Dictionary<String, ILiveFormControl> CopyControls(Dictionary<String, ILiveFormControl> controlsToCopy)
        {
            var controls = new Dictionary<String, ILiveFormControl>();
            var tmpControlCounter = new Dictionary<string, long>();
            ILiveFormControl tmpControl;

            foreach (ILiveFormControl control in controlsToCopy.Values)
            {
                tmpControl = ControlFactory.CloneCtrl(control);
                if (!tmpControlCounter.ContainsKey(control.GUID))
                    tmpControlCounter.Add(control.GUID, _controlCounter[control.GUID]);
                else
                    tmpControlCounter[control.GUID]++;
                tmpControl.Name = control.GUID + "_" + tmpControlCounter[control.GUID];
                controls.Add(tmpControl.Name, tmpControl);
            }

            return controls;
        }

        /// <summary>
        /// In design mode every added control is renamed, so the first G control placed becomes
        /// G_0, the next G_1.
        /// </summary>
        public void ControlPlaced(object sender, ControlEventArgs e)
        {
            if (_liveForm.Designmode)
            {
                var tmpGuid = ((ILiveFormControl) e.Control).GUID;
                if (!_controlCounter.ContainsKey(tmpGuid))
                    _controlCounter.Add(tmpGuid, 0);
                e.Control.Name = tmpGuid + "_" + _controlCounter[tmpGuid];
                _controlCounter[tmpGuid]++;
            }
            // Listeners are told of the addition in both modes, not only in design mode.
            _liveForm.OnControlAdded((ILiveFormControl) e.Control);
        }

        public void ControlRemoved(object sender, ControlEventArgs e)
        {
            _liveForm.OnControlRemoved((ILiveFormControl) e.Control);
        }
    }
}
