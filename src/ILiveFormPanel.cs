/*
 * Contract for the panel that hosts live-form controls: it registers control types, creates
 * controls from an identifier and name, raises events when controls are added, moved or removed,
 * and exposes named panel parameters.
 */
using System;
using HelperLib;

namespace LiveForm
{
	public delegate void LiveFormControlChanged(LiveFormPanel sender, ILiveFormControl control);
	public interface ILiveFormPanel
	{
		bool Designmode {get; set;}

		void RegisterControl(Type controlType);
		ReadOnlyDictionary<string, ILiveFormControl> RegisteredControls{get;}
		ILiveFormControl CreateControl(string guid, string name);
		System.Windows.Forms.Control.ControlCollection Controls{get;}
		event LiveFormControlChanged ControlAdded;
		event LiveFormControlChanged ControlMoved;
		event LiveFormControlChanged ControlRemoved;
		System.Collections.Generic.List<ControlParameter> Parameters { get; }
		object GetParameter(string name);
		void SetParameter(string name, object value);
	}
}
