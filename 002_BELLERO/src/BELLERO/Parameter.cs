/*
 * Wraps one value of type T, which is read-only after construction.
 */
namespace BELLERO
{
    public class Parameter<T>
    {
        private T m_value;
        public T Value { get { return m_value; } }

        public Parameter(T _value)
        {
            m_value = _value;
        }
    }
}
