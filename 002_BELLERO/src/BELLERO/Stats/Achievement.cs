/*
 * Holds one achievement's id with a progressive flag and a validated flag. Validated is
 * overloaded: the form with no argument reads the flag, and the form with a bool sets it.
 */
namespace BELLERO.Stats
{
    class Achievement
    {
        string m_ID;
        bool m_bProgressive;
        bool m_bValidated;

        public string ID()
        {
            return m_ID;
        }

        public bool Validated()
        {
            return m_bValidated;
        }

        public void Validated( bool value )
        {
            m_bValidated = value;
        }

        public Achievement( string _ID, bool _bProgressive, bool _bValidated )
        {
            m_ID = _ID;
            m_bProgressive = _bProgressive;
            m_bValidated = _bValidated;
        }
    }
}
