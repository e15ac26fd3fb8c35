/*
 * Delegate shapes for reading and writing a named property value.
 */
using System.Drawing.Design;

namespace LiveForm
{
	//the delegate methods
	internal delegate object PropertyGetDelegate(string prop);
	internal delegate void PropertySetDelegate(string prop, object value);
}
