/*
 * Kinds of clipboard change for controls: copied, cut, new, cleared.
 */
namespace LiveForm
{
	public enum EControlClipboardChangedType{Copied, Cuted, New, Clear};

}
