/*
 * Captures a control as clipboard-ready data: its type's name and namespace plus a table of its
 * serializable property values keyed by property name. The clipboard format is registered once,
 * under the type's full name, in the static constructor and shared through Format.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace LiveForm
{
	[Serializable]
	public class CBFormCtrl
	{
		static private readonly DataFormats.Format _format;
		static CBFormCtrl()
		{
			_format = DataFormats.GetFormat( typeof(CBFormCtrl).FullName );
		}
		static public DataFormats.Format Format
		{
			get { return _format;}
		}

		private readonly Hashtable _propertyList = new Hashtable();
		public CBFormCtrl()
		{

		}
		public CBFormCtrl(Control ctrl)
		{
			CtrlName    = ctrl.GetType().Name;
			PartialName = ctrl.GetType().Namespace;
			System.ComponentModel.PropertyDescriptorCollection props
				= System.ComponentModel.TypeDescriptor.GetProperties(ctrl);
			foreach( System.ComponentModel.PropertyDescriptor prop in  props)
			{
				try
				{
					// Only properties whose type is serializable are kept so the object can be
					// serialized; a failing getter or a duplicate key is traced and that property
					// skipped.
					if( prop.PropertyType.IsSerializable )
						_propertyList.Add(prop.Name, prop.GetValue(ctrl));
				}
				catch( Exception exc )
				{
					System.Diagnostics.Trace.WriteLine(exc.Message);
				}
			}
		}

		private string _ctrlName;
		public string CtrlName
		{
			set { _ctrlName = value;}
			get { return _ctrlName;}
		}
		private string _partialName;
		public string PartialName
		{
			set { _partialName = value;}
			get { return _partialName;}
		}

		public Hashtable PropertyList
		{
			get { return _propertyList;}
		}
	}
}
