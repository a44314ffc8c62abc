/*
 * Keeps one shared GameAPI, built on the first BuildAPI call from the requested kind and returned
 * by GameAPI(). Later BuildAPI calls keep the existing instance. Steam and Blank requests both
 * yield a BlankGameAPI.
 */
namespace BELLERO.API {
    using Microsoft.Xna.Framework.Graphics;

    class GameAPIManager {
        protected static GameAPI m_gameAPI = null;

        /// <summary>
        /// Private, so the class is used only through its static members.
        /// </summary>
        private GameAPIManager() {
        }

        public static void BuildAPI(eGameAPI _type) {
            if (m_gameAPI==null) {
                switch(_type) {
                    case eGameAPI.SteamGameAPI:
                        m_gameAPI = new BlankGameAPI();
                        break;
                    case eGameAPI.BlankGameAPI:
                        m_gameAPI = new BlankGameAPI();
                        break;

                    case eGameAPI.X360GameAPI:
                        m_gameAPI = new XnaGameAPI();
                        break;
                    default:
                        break; 
                }

                m_gameAPI.Build();
            }
        }

        public static GameAPI GameAPI() {
            return m_gameAPI;
        }
    }
}
