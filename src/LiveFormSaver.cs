/*
 * Turns a LiveFormPanel's controls and panel parameters into a list of serializable records, and
 * rebuilds a panel from such a list. Save writes one controls record followed by a
 * panel-parameters record, each tagged with a fixed identifier string. Restore clears the panel
 * and acts on each record according to that identifier. The saver keeps the last list it saved or
 * restored, and the parameterless Restore reuses it.
 */
using System;
using System.Collections;
using HelperLib;

namespace LiveForm
{
	public class LiveFormSaver
	{
		/// <summary>
		/// Holds the list last built by Save or passed to Restore; Save returns this same instance,
		/// so a later Save clears what an earlier caller received.
		/// </summary>
		private ArrayList _myData = new ArrayList();
		public LiveFormSaver()
		{
			
		}

		public ArrayList Save(LiveFormPanel panel)
		{
			if (panel !=null)
			{
				_myData.Clear();
				// The controls record goes first, so on restore the controls exist before panel
				// parameters are applied.
				_myData.Add( SaveControls(panel) );
				_myData.AddRange( SaveFormParameters(panel) );
				return _myData;
			}
			return null;
		}
		public void Restore(LiveFormPanel panel)
		{
			// Throws when nothing has been saved or restored yet, or when the held list is empty.
			if (_myData !=null && _myData.Count != 0)
				Restore(_myData, panel);
			else
				throw new System.Exception("No data to restore");
		}
		public void Restore(ArrayList data, LiveFormPanel panel)
		{
			_myData = data;
			// Existing controls are removed and disposed first so restored ones do not add to them.
			ArrayList removed = new ArrayList(panel.Controls);
			panel.Controls.Clear();
			foreach (System.Windows.Forms.Control control in removed) control.Dispose();
			//Restore form-parameters
			foreach( SavedObject saved in _myData)
			{
				// Records are matched by their identifier string; an unrecognised one is ignored.
				switch( saved.Guid )
				{
					case "{D186D5D5-890B-4466-90EB-1576AEC20DF7}": //Panelsize
						panel.Size = (System.Drawing.Size) saved.Value;
						break;
					case "{8B64A95E-E59E-4dd7-A86A-EB3E73E87ED7}": //panel parameters
							foreach( SavedParameters ctrlParam in (ArrayList)saved.Value)
							{
								panel.SetParameter(ctrlParam.Name, ctrlParam.Value );
							}
						break;
					case "{379D4057-DBF2-492f-A07B-D414FD38B34B}":
							RestoreControls(panel, (ArrayList)saved.Value);
						break;
				}
			}
		}
		private void RestoreControls(LiveFormPanel panel, ArrayList controls)
		{
			ILiveFormControl ctrl;
			foreach( SavedControl savedControl in controls)
			{
				// A null from CreateControl skips that entry entirely.
				ctrl = panel.CreateControl(savedControl.Guid, savedControl.Name);
				if( ctrl!= null)
				{
					foreach(SavedParameters param in savedControl.Parameters)
					{
						// Parameters are set before the control joins the panel.
						ctrl.setParameter(param.Name, param.Value);
					}
					panel.Controls.Add((System.Windows.Forms.Control)ctrl);
				}
			}
		}

		private SavedObject SaveControls(LiveFormPanel panel)
		{
			SavedObject controlsSavedObject = new SavedObject();
			controlsSavedObject.Name = "Controls";
			controlsSavedObject.Guid = "{379D4057-DBF2-492f-A07B-D414FD38B34B}";
			controlsSavedObject.Value = new ArrayList();
			controlsSavedObject.Typ = controlsSavedObject.Value.GetType();
			
			// Each item in panel.Controls is cast to ILiveFormControl, so every hosted control
			// must implement it or the loop throws.
			foreach( ILiveFormControl control in panel.Controls )
			{
				SavedControl savedCtrl = new SavedControl();
				savedCtrl.Guid = control.GUID;
				savedCtrl.Name = control.Name;
				foreach( ControlParameter param in control.Parameters)
				{
					SavedParameters savedParameters = new SavedParameters();
					savedParameters.Name = param.Name;
					// Only parameter names come from Parameters; each value is read live through
					// getParameter.
					savedParameters.Value= control.getParameter(param.Name);
					savedCtrl.Parameters.Add( savedParameters ); 
				}
				((ArrayList)controlsSavedObject.Value).Add( savedCtrl );
			}
			return controlsSavedObject;
		}

		private SavedObject[] SaveFormParameters(LiveFormPanel panel)
		{
			ArrayList data = new ArrayList();

			//panelparameters
			SavedObject pnlSavedObject = new SavedObject();
			pnlSavedObject.Name = "ControlPanelParameters";
			pnlSavedObject.Guid = "{8B64A95E-E59E-4dd7-A86A-EB3E73E87ED7}";
			pnlSavedObject.Value = new ArrayList();
			pnlSavedObject.Typ   = pnlSavedObject.Value.GetType();
			foreach( ControlParameter param in panel.Parameters)
			{
				SavedParameters savedParams = new SavedParameters();
				savedParams.Name = param.Name;
				savedParams.Value = panel.GetParameter(param.Name);
				((ArrayList)pnlSavedObject.Value).Add( savedParams );
			}
			data.Add( pnlSavedObject );

			// Yields a one-element array holding the panel-parameters record.
			return (SavedObject[])data.ToArray( typeof(SavedObject));
		}
	}
	/// <summary>
	/// Serializable records that make up a saved list: a tagged value, a control with its
	/// identifier, name and parameter list, and a name/value pair.
	/// </summary>
	[Serializable]
	class SavedObject
	{
		public string Guid;
		public string Name;
		public Type   Typ;
		public object Value;
	}
	[Serializable]
	class SavedControl
	{
		public string Guid;
		public string Name;
		public ArrayList Parameters = new ArrayList();
	}
	[Serializable]
	class SavedParameters
	{
		public string Name;
		public object Value;
	}
}
