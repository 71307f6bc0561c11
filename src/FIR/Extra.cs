/*
 * Holds the extra chosen for one turn: its fixed type, whether it was used and the position it was
 * applied on.
 */
namespace FIR
{
    public class Extra
    {
        readonly ExtraType.Type m_type;

        public Extra(ExtraType.Type _type)
		{
			Used = false;
            m_type = _type;
		}

        public bool Used { get; set; }

        public FieldPos AppliedOnPos { get; set; }

        public ExtraType.Type Type { get {return m_type; } }

        public bool IsSelectAction { get { return m_type == ExtraType.Type.Repaint || m_type == ExtraType.Type.RemoveCube; } }
    }
}
