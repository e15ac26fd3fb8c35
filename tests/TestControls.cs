using LiveFormExample;

namespace LiveForm.Tests
{
    /// <summary>
    /// A second type under the GUID of TextLabel.
    /// </summary>
    public class SameGuidLabel : TextLabel
    {
    }

    /// <summary>
    /// A second basic control, whose name sorts before "Text label".
    /// </summary>
    public class AnotherLabel : TextLabel
    {
        public override string VisibleName { get { return "Another label"; } }
        public override string GUID { get { return "AnotherLabel"; } }
    }
}
