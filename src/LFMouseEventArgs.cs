/*
 * Mouse event arguments copied from an existing event, with a Cancel flag that starts false.
 */
using System.Windows.Forms;

namespace LiveForm
{
	public class LFMouseEventArgs : MouseEventArgs
	{
		private bool myCancel = false;

		public LFMouseEventArgs(MouseEventArgs e) : base( e.Button, e.Clicks, e.X, e.Y, e.Delta )
		{
		}
		public bool Cancel
		{
			set {myCancel = value;}
			get {return myCancel;}
		}
	}
}
