/*
 * Holds one value of any type together with an editable flag that is true by default and fixed at
 * construction; setValue does not consult the flag, it is only reported.
 */
namespace BELLERO
{	
	public class BehaviourParameter<T>
	{
		T		m_value = default(T);
		bool	m_bEditable = true;

        public BehaviourParameter(T _value)
		{
			m_value = _value;
		}

        public BehaviourParameter(T _value, bool _bEditable)
        {
            m_value = _value;
            m_bEditable = _bEditable;
        }
	
		public T getValue()
		{
			return m_value;
		}
		
		public void setValue( T _value )
		{
			
			m_value = _value;
		}

        public bool isEditable()
        {
            return m_bEditable;
        }
	
	}
}
